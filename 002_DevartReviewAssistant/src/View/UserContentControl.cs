using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    public partial class UserContentControl : DisposableControl, IComponentConnector
    {
        public static readonly DependencyProperty ShowIsAdminProperty = DependencyProperty.Register(StringResolver.GetString(1489271618), typeof (bool), typeof (UserContentControl), new UIPropertyMetadata(true));
#if PASTED_GENERATED_LOADER // the XAML compiler generates these from UserContentControl.xaml; this pasted copy loads by a hidden-string URI
        private bool _contentLoaded;
        internal TextBox ContentTextBox;
#endif

        public UserContentControl()
        {
            this.InitializeComponent();
        }

        public bool ShowIsAdmin
        {
            get
            {
                return (bool) this.GetValue(UserContentControl.ShowIsAdminProperty);
            }
            set
            {
                this.SetValue(UserContentControl.ShowIsAdminProperty, value);
            }
        }

#if PASTED_GENERATED_LOADER // the XAML compiler generates these from UserContentControl.xaml; this pasted copy loads by a hidden-string URI
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringResolver.GetString(1489271664), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                this.ContentTextBox = (TextBox) target;
                return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
