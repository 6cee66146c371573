/*
 * Event arguments carrying a parameter plus a Cancel flag that handlers set and the raiser reads
 * afterwards.
 */
using System;

namespace Devart.Common {
    [CLSCompliant(true)]
    public static class CancelParamEventArgs {
        /// <summary>
        /// The constructor is internal, so code in other assemblies creates instances through this
        /// factory, with the type inferred from param.
        /// </summary>
        public static CancelParamEventArgs<TParam> From<TParam>(TParam param) {
            return new CancelParamEventArgs<TParam>(param);
        }
    }

    [CLSCompliant(true)]
    public class CancelParamEventArgs<TParam> : ParamEventArgs<TParam> {
        private bool cancelRequested;

        internal CancelParamEventArgs(TParam param) : base(param) {}

        public bool Cancel {
            get { return this.cancelRequested; }
            set { this.cancelRequested = value; }
        }
    }

    public delegate void CancelParamEventHandler<TParam>(object sender, CancelParamEventArgs<TParam> e);
}
