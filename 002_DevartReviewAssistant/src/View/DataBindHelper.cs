/*
 * Forces data bindings that an action leaves pending to transfer their values synchronously, by
 * reaching into the WPF binding engine through reflection. InstantBindingEngineInstance finds the
 * engine's _pendingAsync list. PerformWithInstantBinding walks that list to its last node, runs
 * the action, then pushes at once, with TransferValue, every node appended after that point that
 * is still pending. Reflected members are looked up on first use and cached in static fields. When
 * any lookup fails, the helpers return null or -1, so the action still runs with normal binding
 * behaviour.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Provides WPF data-bind helper method.
    /// </summary>
    public static class DataBindHelper
    {
        // static members.
        public const int PendingStatus = 0;
        /// <summary>
        /// Status that, when a node reports it after the synchronous transfer, makes the helper set
        /// that node back to PendingStatus.
        /// </summary>
        public const int RetryStatus = 3;

        /// <summary>
        /// The engine object is captured once, on the first successful lookup. The _pendingAsync
        /// field is then read from that same object on every later call.
        /// </summary>
        private static object _Engine;
        private static FieldInfo _EngineField;
        /// <summary>
        /// These handles are taken from the type of the first node passed in and reused for every
        /// later node, so all nodes are expected to share that type.
        /// </summary>
        private static FieldInfo _Next;
        private static FieldInfo _Status;
        private static MethodInfo _TransferValue;

        /// <summary>
        /// Executes specified action if all the bindings within the action are completed synchronously (instantly).
        /// </summary>
        /// <param name="action"></param>
        public static void PerformWithInstantBinding(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // get engine instance.
            object engine = InstantBindingEngineInstance;

            // if - else - engine instance is not found.
            if (engine == null)
            {
                // execute action.
                action.Invoke();
                // do default behavior, since we could not find the engine.
                return;
            }

            // get the uppermost node.
            object node = NextNode(engine);
            // Moves to the tail so that, after the action, only nodes added beyond this point are
            // inspected.
            while (node != null)
            {
                engine = node;
                node = NextNode(engine);
            }

            // excute action.
            action.Invoke();

            // get list of failed bindings.
            List<object> failedNodes = new List<object>();
            // Starts from the node after the old tail, so nodes already pending before the action
            // are left alone.
            engine = NextNode(engine);
            while (engine != null)
            {
                if (NodeStatus(engine) == PendingStatus)
                    failedNodes.Add(engine);

                engine = NextNode(engine);
            }

            // all failed nodes are transferred synchronously,
            // nodes asked to retry are set back to pending.
            foreach (object node_1 in failedNodes)
            {
                // transfer node value synchronously.
                TransferValue(node_1, false);

                // The literal 0 equals PendingStatus, so a node that reports RetryStatus is put
                // back into the pending state.
                if (NodeStatus(node_1) == RetryStatus) // if we are asked to retry this node.
                    NodeStatus(node_1, 0);  // set status to pending.
            }
        }

        /// <summary>
        /// Gets field info by reflection.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="name"></param>
        /// <param name="isPublic"></param>
        /// <returns></returns>
        private static FieldInfo GetFieldInfo(object instance, string name, bool isPublic) // instance field only flags.
        {
            // A null instance yields null, which makes each caller fall back to its do-nothing
            // result. IgnoreCase lets the names match fields whose casing differs.
            if (instance == null)
                return null;

            // init flag.
            BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Instance;

            // set flags.
            if (isPublic)
                flags |= BindingFlags.Public;
            else
                flags |= BindingFlags.NonPublic;

            // get engine field info.
            return instance.GetType().GetField(name, flags);
        }

        /// <summary>
        /// Gets the instance of WPF binding engine, of the current dispatcher.
        /// </summary>
        private static object InstantBindingEngineInstance
        {
            get
            {
                // get "_EngineField" (field info of "_Engine" field of current dispatcher) and "_Engine" instance.
                if (_EngineField == null)
                {
                    // This lookup is repeated on every call until it succeeds, because
                    // _EngineField stays null while any step fails.
                    Type engineType = typeof(BindingExpression).Assembly.GetType("System.Windows.Data.BindingExpression+UpdateTreeNode");
                    if (engineType != null)
                    {
                        PropertyInfo engineProperty = engineType.GetProperty("Engine", BindingFlags.NonPublic | BindingFlags.Static);
                        if (engineProperty != null)
                        {
                            _Engine = engineProperty.GetValue(null, null);
                            if (_Engine != null)
                                _EngineField = GetFieldInfo(_Engine, "_pendingAsync", false);
                        }
                    }
                }

                // get _pendingAsync's value.
                if (_EngineField != null)
                    return _EngineField.GetValue(_Engine);

                return null;
            }
        }

        // get or set status of NotNode, Status proeprty, within _pendingAsync.
        private static object NextNode(object target)
        {
            // get local '_Next' field info.
            if (_Next == null)
                _Next = GetFieldInfo(target, "_next", true);

            // return '_Next' fieldue (actually local Next property).
            if (_Next != null)
                return _Next.GetValue(target);

            return null;
        }

        private static int NodeStatus(object target)
        {
            // get local '_Status' field info.
            if (_Status == null)
                _Status = GetFieldInfo(target, "Status", true);

            if (_Status != null)
            {
                object status = _Status.GetValue(target);
                // Only enum-typed values are read, and the unboxing cast needs an int-based enum.
                // Anything else gives -1, which never equals PendingStatus or RetryStatus.
                if (status is Enum)
                    return (int)status;
            }
            return -1;
        }

        private static void NodeStatus(object target, int newValue)
        {
            // get local '_Status' field info.
            if (_Status == null)
                _Status = GetFieldInfo(target, "Status", true);

            // check whether '_Status' field info is found.
            if (_Status != null)
                _Status.SetValue(target, Enum.ToObject(_Status.FieldType, newValue));
        }

        // invoke WPF binding method.
        private static void TransferValue(object target, bool isAsync)
        {
            if (_TransferValue == null && target != null)
                _TransferValue = target.GetType().GetMethod("TransferValue", BindingFlags.Instance | BindingFlags.Public);

            if (_TransferValue != null)
                _TransferValue.Invoke(target, new object[] { isAsync });
        }
    }
}
