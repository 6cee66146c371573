/*
 * Offers a static From method that builds a HandledParamEventArgs<TParam> around a given param
 * object. The compiler infers TParam from the argument, so callers do not have to spell out the
 * type.
 */
using System;
namespace Devart.Common
{
  /// <summary>
  /// Represents a class which provides <see cref="HandledParamEventArgs.From&lt;TParam&gt;"/> method for easy creation of instances 
  /// of <see cref="HandledParamEventArgs&lt;TParam&gt;"/> with type inference.
  /// </summary>
  /// <remarks>
  /// <para>
  /// Instances of this class are not associated with <see cref="HandledParamEventArgs&lt;TParam&gt;"/>, they are singletons only used 
  /// as target for helper extension methods.
  /// </para>
  /// </remarks>
  [CLSCompliant(true)]
  public static class HandledParamEventArgs
  {
    #region [static] HandledParamEventArgs.From<TParam> method

    /// <summary>
    /// Constructs an instance of <see cref="HandledParamEventArgs&lt;TParam&gt;"/> with type inference.
    /// </summary>
    /// <typeparam name="TParam">Type of param object.</typeparam>
    ///
    /// <param name="param">Param object that will be passed when the event is raised.</param>
    ///
    /// <returns>
    /// <para>Instance of <see cref="HandledParamEventArgs&lt;TParam&gt;"/>.</para>
    /// </returns>
    public static HandledParamEventArgs<TParam> From<TParam>(TParam param)
    {
      // Each call creates a separate new instance from the given param.
      return new HandledParamEventArgs<TParam>(param);
    }

    #endregion
  }

  /// <summary>
  /// Event arguments that carry a param object and let a handler mark the event as handled.
  /// </summary>
  /// <typeparam name="TParam">Type of param object.</typeparam>
  [CLSCompliant(true)]
  public class HandledParamEventArgs<TParam> : ParamEventArgs<TParam>
  {
    private bool handled;

    internal HandledParamEventArgs(TParam param) : base(param) { }

    /// <summary>
    /// Gets or sets a value indicating whether the event has been handled.
    /// </summary>
    public bool Handled
    {
      get { return this.handled; }
      set { this.handled = value; }
    }
  }
}
