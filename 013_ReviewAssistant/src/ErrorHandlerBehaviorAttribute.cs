/*
 * Lets a WCF service attribute name an IErrorHandler type. When the host applies service
 * behaviors, one instance of that type is created and added to the error handlers of every channel
 * dispatcher. The validation and binding-parameter hooks do nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

/// <summary>
/// Provides a behavior for WCF services which adds an error handler of the specified type to all channel dispatchers.
/// </summary>
public sealed class ErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior {
  private Type _handlerClasstype;

  /// <summary>
  /// Initializes a new instance of the <see cref="ErrorHandlerBehaviorAttribute"/> class with specified <paramref name="handlerClasstype"/>.
  /// </summary>
  /// <param name="handlerClasstype">A type of the error handler class which implements <see cref="IErrorHandler"/> interface.</param>
  public ErrorHandlerBehaviorAttribute(Type handlerClasstype) {
    _handlerClasstype = handlerClasstype;
  }

  void IServiceBehavior.Validate(ServiceDescription description, ServiceHostBase host) {
  }

  void IServiceBehavior.AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) {
  }

  void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host) {
    IErrorHandler errorHandler;
    try {
      // The type needs a public parameterless constructor and must implement IErrorHandler. A
      // missing constructor or a failed cast is rethrown as ArgumentException with the original as
      // inner exception, and a null type escapes as ArgumentNullException.
      errorHandler = (IErrorHandler)Activator.CreateInstance(_handlerClasstype);
    }
    catch (MissingMethodException msme) {
      throw new ArgumentException(ResourceDecoder.GetText(-1621929864), msme);
    }
    catch (InvalidCastException ice) {
      throw new ArgumentException(ResourceDecoder.GetText(-1621929755), ice);
    }
    // All dispatchers share the single instance, so it must cope with calls from several channels
    // at once.
    foreach (ChannelDispatcherBase dispatcherBase in host.ChannelDispatchers) {
      ChannelDispatcher dispatcher = dispatcherBase as ChannelDispatcher;
      dispatcher.ErrorHandlers.Add(errorHandler);
    }
  }
}
