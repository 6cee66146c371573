using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    public partial class VCAndDiffToolControl : DisposableControl, IComponentConnector
    {
#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VCAndDiffToolControl.xaml; this pasted copy loads by a hidden-string URI
        private bool _contentLoaded;
#endif

        public VCAndDiffToolControl()
        {
            this.InitializeComponent();
        }

#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VCAndDiffToolControl.xaml; this pasted copy loads by a hidden-string URI
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringResolver.GetString(1489271312), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
#endif
    }
}
