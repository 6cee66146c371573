/*
 * Runs delegates on the dispatcher stored by SetCurrentThreadAsMain, either waiting for the result
 * or queued, and sends every exception, whether from the delegate or from the dispatch itself, to
 * the static Failed event instead of throwing. SetCurrentThreadAsMain must run on the main thread
 * before any Invoke or BeginInvoke; until then the field is null, so the dispatch call throws and
 * that exception also goes to Failed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Devart.Common;

namespace Devart.ReviewAssistant.Common
{
	public static class SafeInvoker
	{
		private static Dispatcher dispatcher;

		public static event ParamEventHandler<Exception> Failed;

		public static object Invoke(Delegate method, params object[] args)
		{
			return Invoke(DispatcherPriority.Normal, method, args);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception type is unkown.")]
		public static object Invoke(DispatcherPriority priority, Delegate method, params object[] args)
		{
			// DynamicInvoke wraps exceptions thrown by the method in TargetInvocationException,
			// which is what Failed receives.
			Func<object> invoke = delegate
			{
				try
				{
					return method.DynamicInvoke(args);
				}
				catch (Exception exception)
				{
					InvokeFailed(exception);
				}

				// A failed delegate yields null, so a caller cannot tell a failure from a genuine
				// null result.
				return null;
			};

			try
			{
				return dispatcher.Invoke(priority, invoke);
			}
			catch (Exception exception)
			{
				InvokeFailed(exception);
			}

			return null;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception type is unkown.")]
		public static void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
		{
			Action invoke = delegate
			{
				try
				{
					method.DynamicInvoke(args);
				}
				catch (Exception exception)
				{
					InvokeFailed(exception);
				}
			};

			try
			{
				dispatcher.BeginInvoke(priority, invoke);
			}
			catch (Exception exception)
			{
				InvokeFailed(exception);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetCurrentThreadAsMain()
		{
			dispatcher = Dispatcher.CurrentDispatcher;
		}

		private static void InvokeFailed(Exception exception)
		{
			// With no subscribers the exception is discarded; the sender is null because the class
			// is static.
			if (Failed != null)
			{
				Failed(null, ParamEventArgs.From(exception));
			}
		}
	}
}
