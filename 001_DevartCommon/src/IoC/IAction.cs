/*
 * Written from its callers: 002 ActionBase implements IAction, ActionsManager keeps actions by type,
 * and 011 CommandHandler binds a menu command to an action, reading Visible and Latched from the
 * two optional interfaces.
 */
namespace Devart.Common.IoC {
    public interface IAction {
        bool Enabled { get; }

        string Description { get; }

        bool Execute(params object[] args);
    }

    public interface IVisibleAction {
        bool Visible { get; }
    }

    public interface ILatchedAction {
        bool Latched { get; }
    }
}
