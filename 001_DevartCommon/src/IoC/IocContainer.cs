/*
 * Written from its only caller, IocServiceResolver, which uses nothing of the container but its
 * type and a cast to IServiceContainer; no other code in the repository uses the IoC classes.
 */
namespace Devart.Common.IoC {
    public class IocContainer {
    }
}
