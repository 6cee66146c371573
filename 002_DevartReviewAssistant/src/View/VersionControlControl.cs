using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    public partial class VersionControlControl : DisposableControl, IComponentConnector
    {
#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VersionControlControl.xaml; this pasted copy loads by a hidden-string URI
        private bool _contentLoaded;
#endif

        public VersionControlControl()
        {
            this.InitializeComponent();
        }

        private void SubversionPathClick(object sender, RoutedEventArgs e)
        {
            VersionControlViewModel dataContext = this.DataContext as VersionControlViewModel;
            if (dataContext != null)
            {
                string path = dataContext.SubversionPath;
                if (DialogHelper.SelectFile(StringResolver.GetString(1489257923), ref path))
                {
                    dataContext.SubversionPath = path;
                }
            }
        }

        private void MercurialPathClick(object sender, RoutedEventArgs e)
        {
            VersionControlViewModel dataContext = this.DataContext as VersionControlViewModel;
            if (dataContext != null)
            {
                string path = dataContext.MercurialPath;
                if (DialogHelper.SelectFile(StringResolver.GetString(1489257973), ref path))
                {
                    dataContext.MercurialPath = path;
                }
            }
        }

        private void PerforcePathClick(object sender, RoutedEventArgs e)
        {
            VersionControlViewModel dataContext = this.DataContext as VersionControlViewModel;
            if (dataContext != null)
            {
                string path = dataContext.PerforcePath;
                if (DialogHelper.SelectFile(StringResolver.GetString(1489257731), ref path))
                {
                    dataContext.PerforcePath = path;
                }
            }
        }

        // The Git path picker: the pasted Connect attached this body as a lambda to the third
        // button; VersionControlControl.xaml attaches it by this name.
        private void GitPathClick(object sender, RoutedEventArgs e)
        {
            VersionControlViewModel dataContext = this.DataContext as VersionControlViewModel;
            if (dataContext != null)
            {
                string path = dataContext.GitPath;
                if (DialogHelper.SelectFile(StringResolver.GetString(1489257753), ref path))
                {
                    dataContext.GitPath = path;
                }
            }
        }

#if PASTED_GENERATED_LOADER // the XAML compiler generates these from VersionControlControl.xaml; this pasted copy loads by a hidden-string URI
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringResolver.GetString(1489257783), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((Button) target).Click += new RoutedEventHandler(this.SubversionPathClick);
                    return;

                case 2:
                    ((Button) target).Click += new RoutedEventHandler(this.MercurialPathClick);
                    return;

                case 3:
                    ((Button) target).Click += delegate (object sender, RoutedEventArgs args) {
                        VersionControlViewModel dataContext = this.DataContext as VersionControlViewModel;
                        if (dataContext != null)
                        {
                            string path = dataContext.GitPath;
                            if (DialogHelper.SelectFile(StringResolver.GetString(1489257753), ref path))
                            {
                                dataContext.GitPath = path;
                            }
                        }
                    };
                    return;

                case 4:
                    ((Button) target).Click += new RoutedEventHandler(this.PerforcePathClick);
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
