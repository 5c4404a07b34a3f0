/*
 * Holds what is needed to create a KKM interactor inside a given AppDomain and builds one on
 * request, wrapped in SafeInteractorExecutor with the plugin's logger. Any failure is logged under
 * the plugin class name and null is returned, so callers must check for null.
 */
using System;

using VelsaRo.SDK;
using VelsaRo.SDK.Interactor;
using TeldaDor.ServicePart.Interactions.KKM;
using TeldaDor.SdkManager.SafeExecutors;

namespace TeldaDor.SdkManager.Models
{
    public class InteractorInfo : ISafeInstanceCreator
    {
        private readonly Type _type;
        private readonly AppDomain _domain;
        private readonly ILog _logger;
        private readonly string _pluginClassName;
        private readonly PluginContext _context;

        public InteractorInfo(Type type, AppDomain domain, ILog logger, string pluginClassName, PluginContext context)
        {
            _type = type;
            _domain = domain;
            _logger = logger;
            _pluginClassName = pluginClassName;
            _context = context;
        }

        public IBaseSuiteInteractor CreateInteractorSafe()
        {
            try
            {
                // The instance is created from the type's assembly file in the stored domain
                // through its parameterless constructor. The cast throws if the type is not an
                // IBaseKkmInteractor.
                IBaseKkmInteractor interactor = (IBaseKkmInteractor)Activator.CreateInstanceFrom(
                    _domain,
                    _type.Assembly.ManifestModule.FullyQualifiedName,
                    _type.FullName
                ).Unwrap();
                interactor.Context = _context;
                return new SafeInteractorExecutor(interactor, _logger);
            }
            catch (Exception e)
            {
                _logger.Error(_pluginClassName, "Failed to create interactor " + _type.FullName + ": " + e.Message);
                return null;
            }
        }
    }
}
