/*
 * A mend for Mono's WCF (the help endpoint, whose operation takes every action: Action = "*"). Mono builds that
 * operation but dispatches such messages to a separate catch-all operation without an invoker ("DispatchOperation
 * '*' ... requires Invoker"). This behavior hands the catch-all to the contract's own "*" operation, which takes
 * no request to deserialize. Where the catch-all has its invoker (the .NET Framework) nothing changes.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Devart.ReviewAssistant.Server
{
  internal sealed class CatchAllOperationBehavior : IEndpointBehavior
  {
    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
    {
    }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
      DispatchRuntime runtime = endpointDispatcher.DispatchRuntime;
      if (runtime.UnhandledDispatchOperation == null || runtime.UnhandledDispatchOperation.Invoker != null)
        return;
      foreach (DispatchOperation operation in runtime.Operations)
      {
        if (operation.Action == "*" && operation.Invoker != null)
        {
          operation.DeserializeRequest = false;
          runtime.UnhandledDispatchOperation = operation;
          return;
        }
      }
    }

    public void Validate(ServiceEndpoint endpoint)
    {
    }
  }
}
