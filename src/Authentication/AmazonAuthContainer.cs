/*
 * Holds one process-wide Autofac container built from AuthMapModule.
 */
using Autofac;

namespace Sonic.Authentication
{
    public class AmazonAuthContainer
    {
        public static IContainer Instance;

        /// <summary>
        /// Runs once, before the type is first used, so Instance is ready when first read.
        /// </summary>
        static AmazonAuthContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<AuthMapModule>();
            Instance = builder.Build();
        }
    }
}
