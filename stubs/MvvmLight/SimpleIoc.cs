// Stand-in for MvvmLight's SimpleIoc (the MvvmLightLibs package is not served here): one instance per
// registered type, its constructor's parameters resolved from the other registrations.
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : ServiceLocatorImplBase
    {
        private readonly Dictionary<Type, Type> _classes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            lock (_classes)
            {
                // Registering another class for the same type overwrites the mapping here, where
                // SimpleIoc throws InvalidOperationException.
                _classes[typeof(TInterface)] = typeof(TClass);
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (_classes)
            {
                object instance;
                if (!_instances.TryGetValue(serviceType, out instance))
                {
                    // An unregistered type throws KeyNotFoundException here, where SimpleIoc
                    // throws ActivationException.
                    var constructor = _classes[serviceType].GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                    var parameters = constructor.GetParameters().Select(p => DoGetInstance(p.ParameterType, null)).ToArray();
                    instance = constructor.Invoke(parameters);
                    _instances[serviceType] = instance;
                }
                return instance;
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return new[] { DoGetInstance(serviceType, null) };
        }
    }
}
