/*
 * Resolves every service the shared container registers, apart from Autofac's own, so a missing
 * dependency fails here. It also checks that the two provider interfaces resolve to one instance.
 */
using System.Linq;
using Autofac;
using Autofac.Core;
using Xunit;

namespace Sonic.Authentication.Tests
{
    public class WiringTests
    {
        [Fact]
        public void EveryRegistrationResolvesAndBothProviderInterfacesAreOneInstance()
        {
            var container = AmazonAuthContainer.Instance;
            // Autofac registers its own services, such as ILifetimeScope and IComponentContext, in
            // the Autofac namespace; the filter leaves those out so only this program's
            // registrations are counted.
            var services = container.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services)
                .OfType<TypedService>()
                .Where(service => service.ServiceType.Namespace != "Autofac")
                .ToList();

            // 23 is the number of this program's typed services, so adding or removing a
            // registration means updating this count.
            Assert.Equal(23, services.Count);
            foreach (var service in services)
            {
                Assert.NotNull(container.Resolve(service.ServiceType));
            }
            // Assert.Same passes only if both interfaces come from one shared component, not from
            // two separate registrations or a per-resolve lifetime.
            Assert.Same(container.Resolve<IAuthProvider>(), container.Resolve<IAmazonAuthProvider>());
        }
    }
}
