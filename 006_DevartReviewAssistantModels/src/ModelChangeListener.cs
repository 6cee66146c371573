using System;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// Calls back whenever the model changes, until disposed.
  /// </summary>
  public sealed class ModelChangeListener<T> : IDisposable where T : ModelBase
  {
    private readonly T _model;
    private readonly Action _callback;

    public ModelChangeListener(T model, Action callback)
    {
      _model = model;
      _callback = callback;
      _model.Changed.AddHandler(this, ModelChanged);
    }

    public void Dispose()
    {
      _model.Changed.RemoveHandler(this, ModelChanged);
    }

    private void ModelChanged(object sender, EventArgs e)
    {
      _callback();
    }
  }
}
