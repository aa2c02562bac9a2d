// Stand-in for the Autofac.Integration.Wcf package, which no registry here serves: only the
// member that ServiceHostStarter calls. Service instances are resolved from the Autofac scope.
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Autofac.Integration.Wcf
{
    public static class ServiceHostBaseExtensions
    {
        public static void AddDependencyInjectionBehavior<TContract>(this ServiceHostBase serviceHost, ILifetimeScope lifetimeScope)
        {
            serviceHost.Description.Behaviors.Add(new DependencyInjectionBehavior<TContract>(lifetimeScope));
        }
    }

    class DependencyInjectionBehavior<TContract> : IServiceBehavior, IInstanceProvider
    {
        readonly ILifetimeScope lifetimeScope;

        public DependencyInjectionBehavior(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                foreach (var endpoint in channelDispatcher.Endpoints)
                    if (endpoint.ContractName == ContractDescription.GetContract(typeof(TContract)).Name)
                        endpoint.DispatchRuntime.InstanceProvider = this;
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return lifetimeScope.Resolve<TContract>();
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return GetInstance(instanceContext, null);
        }

        /// <summary>
        /// Here the instance is resolved straight from the given scope and release does nothing.
        /// Autofac's own provider instead resolves each service instance in a child lifetime scope
        /// and disposes that scope when the instance is released.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }
    }
}
