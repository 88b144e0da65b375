using System;
using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Note.Core.Adapters;
using Velnelor.Desktop.Note.Core.Controllers;
using Velnelor.Desktop.Note.Core.UI;

namespace Velnelor.Desktop.Note.Core.LoggingAndIoC
{
    /// <summary>
    /// The Note's own container. The constructor does not call Configure: the platform container does,
    /// after which the first ResolveInstance builds the provider, so registrations must come first.
    /// </summary>
    public class BaseContainer : IContainer
    {
        private readonly ServiceCollection _services = new();
        private readonly Lazy<IServiceProvider> _provider;

        public BaseContainer()
        {
            _provider = new Lazy<IServiceProvider>(() => _services.BuildServiceProvider());
        }

        /// <summary>
        /// Registers what the Note files resolve besides the platform's own types.
        /// </summary>
        protected virtual void Configure()
        {
            For<IApp, App>(true);
            For<IJavascriptAdapter, JavascriptAdapter>(true);
            For<IDebugController, DebugController>(true);
            For<IResourceManager, ResourceManager>(true);
        }

        /// <summary>
        /// singleton true gives one shared instance; false a new one on every resolve.
        /// </summary>
        protected void For<TInterface, TImplementation>(bool singleton)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            if (singleton)
                _services.AddSingleton<TInterface, TImplementation>();
            else
                _services.AddTransient<TInterface, TImplementation>();
        }

        public T ResolveInstance<T>()
        {
            return (T)_provider.Value.GetRequiredService(typeof(T));
        }
    }
}
