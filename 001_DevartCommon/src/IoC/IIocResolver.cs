/*
 * Turns a registration of a container into the object handed out for it.
 */
namespace Devart.Common.IoC {
    public interface IIocResolver {
        object Resolve(IocContainer container, IocRegistration registartion);
    }
}
