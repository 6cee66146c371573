using System;

namespace Devart.Common {
    [CLSCompliant(true)]
    public static class ParamEventArgs {
        public static ParamEventArgs<TParam> From<TParam>(TParam param) {
            return new ParamEventArgs<TParam>(param);
        }

        public static ParamEventArgs<TParam1, TParam2> From<TParam1, TParam2>(TParam1 param1, TParam2 param2) {
            return new ParamEventArgs<TParam1, TParam2>(param1, param2);
        }
    }

    [CLSCompliant(true)]
    public class ParamEventArgs<TParam> : EventArgs {
        private readonly TParam param;

        public ParamEventArgs(TParam param) {
            this.param = param;
        }

        public TParam Param {
            get { return this.param; }
        }
    }

    [CLSCompliant(true)]
    public class ParamEventArgs<TParam1, TParam2> : EventArgs {
        private readonly TParam1 param1;
        private readonly TParam2 param2;

        public ParamEventArgs(TParam1 param1, TParam2 param2) {
            this.param1 = param1;
            this.param2 = param2;
        }

        public TParam1 Param1 {
            get { return this.param1; }
        }

        public TParam2 Param2 {
            get { return this.param2; }
        }
    }

    public delegate void ParamEventHandler<TParam>(object sender, ParamEventArgs<TParam> e);

    public delegate void ParamEventHandler<TParam1, TParam2>(object sender, ParamEventArgs<TParam1, TParam2> e);
}
