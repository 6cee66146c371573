/*
 * Turns UseRecompileOption on for a context at construction and off on Dispose, so a using block
 * limits the recompile hint to the queries inside it.
 */
using System;

namespace Devart.ReviewAssistant.Data
{
  public class RecompileHintScope : IDisposable
  {
    public RecompileHintScope(ReviewAssistantContext context)
    {
      Context = context;
      Context.UseRecompileOption = true;
    }

    public ReviewAssistantContext Context { get; private set; }

    public void Dispose()
    {
      Context.UseRecompileOption = false;
    }
  }
}
