/*
 * Registers the sign-in services in an Autofac container. Most are single instance, so every
 * resolve within one container returns one shared object. The token provider, the settings and the
 * browser request handler have no lifetime set, so each resolve gets a new object. The metrics
 * plugin is created as soon as the module loads, stamped with the UTC time of that moment, and
 * registered as a ready-made instance.
 */
using Autofac;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map.Windows;
using CefSharp;
using Plugin.AmazonTokenManagement;
using Sonic.Amazon.Authentication.AmazonAuthMap.Implementations;
using Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal;
using System;
using System.Net.Http;
using Amazon.Fuel.Common.Contracts;
using Amazon.Fuel.Plugin.Metrics;
using Environment = Amazon.Auth.Map.Environment;

namespace Sonic.Authentication
{
    public class AuthMapModule : Autofac.Module
    {
        private const string AmazonMetricsDeviceId = "DEVICE_TYPE_ID_PLACEHOLDER";

        protected override void Load(ContainerBuilder builder)
        {
            // Built eagerly in Load, so it exists before any service that needs it is resolved.
            IMetricsPlugin metrics = new MetricsPlugin(AmazonMetricsDeviceId, DateTime.UtcNow, "WelbeTor");
            
            builder.RegisterInstance(metrics)
                 .As<IMetricsPlugin>()
                 .SingleInstance();

            builder.RegisterType<SonicAuthPortalURL>()
                .As<IAuthPortalUrl>()
                .SingleInstance()
                ;

            builder.RegisterType<ClientIdProvider>()
                .As<IClientIdProvider>()
                .SingleInstance()
                ;

            builder.RegisterType<DomainProvider>()
                .As<IDomainProvider>()
                .SingleInstance()
                ;

            // The auth library's Environment type, aliased above to keep it apart from
            // System.Environment.
            builder.RegisterType<Environment>()
                .As<IEnvironment>()
                .SingleInstance()
                ;

            builder.RegisterType<FraudMetadata>()
                .As<IFraudMetadata>()
                .SingleInstance()
                ;

            builder.RegisterType<NetworkChangeEventSource>()
                .As<INetworkChangeEventSource>()
                .SingleInstance()
                ;

            builder.RegisterType<NetworkDetector>()
                .As<INetworkDetector>()
                .SingleInstance()
                ;

            builder.RegisterType<AuthService>()
                .As<IAuthService>()
                .SingleInstance()
                ;

            // Registered as its own type only; IPandaService resolves to RetriablePandaService
            // instead.
            builder.RegisterType<PandaService>()
                .SingleInstance()
                ;

            builder.RegisterType<RetriablePandaService>()
                .As<IPandaService>()
                .SingleInstance()
                ;

            builder.RegisterType<SonicAuthPortalWindowFactory>()
                .As<IAuthPortalWindow>()
                .SingleInstance()
                ;

            builder.RegisterType<SonicAuthPortalLocalization>()
                .As<ILocalization>()
                .SingleInstance()
                ;

            builder.RegisterType<InvalidRefreshTokenHandler>()
                .As<IInvalidRefreshTokenHandler>()
                .SingleInstance()
                ;

            builder.RegisterType<RegistryAccessTokenProvider>()
                .As<IAccessTokenProvider>()
                .SingleInstance()
                ;

            // No SingleInstance here, so each resolve creates a new token provider.
            builder.RegisterType<RegisteryTokenProvider>()
                .As<ITokenProvider>()
                ;

            builder.RegisterType<SonicPandaSettings>()
                .As<IPandaSettings>()
                ;

            builder.RegisterType<AuthPortalWindowsBrowserRequestHandler>()
                .As<IRequestHandler>()
                ;

            builder.RegisterType<AppInfo>()
                .As<IAppInfo>()
                .SingleInstance()
                ;

            builder.RegisterType<Logger>()
                .As<ILogger>()
                .SingleInstance()
                ;

            // One shared object answers both interfaces.
            builder.RegisterType<AmazonAuthProvider>()   
                .As<IAuthProvider>()
                .As<IAmazonAuthProvider>()
                .SingleInstance()
                ;

            // One HttpClient for the whole container, given to anything that asks for the concrete
            // type.
            builder.RegisterType<HttpClient>()
                .AsSelf()
                .SingleInstance()
                ;
        }
    }
}
