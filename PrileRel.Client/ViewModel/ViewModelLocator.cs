/*
 * Registers the app's view models and services in MVVM Light's SimpleIoc container and exposes
 * each view model as a property for XAML bindings. The static constructor runs once, before the
 * first property is read, and points the common ServiceLocator at SimpleIoc.Default; each getter
 * then resolves through that locator. SimpleIoc hands out one shared instance per type registered
 * without a key, so every read of a property returns the same view model.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using PrileRel.Service;
using MahApps.Metro.Controls.Dialogs;

namespace PrileRel.Client.ViewModel
{
    public class ViewModelLocator
    {

        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // The real data service is registered only outside the designer, so at design time
            // nothing supplies IDataService.
            if (!GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IDataService, DataService>();
            }

            // Constructor parameters, such as TransactionViewModel's IDataService, are filled from
            // these registrations when an instance is first created.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<CalculatorViewModel>();
            SimpleIoc.Default.Register<CartViewModel>();
            SimpleIoc.Default.Register<CartTotalViewModel>();
            SimpleIoc.Default.Register<ProductsViewModel>();
            SimpleIoc.Default.Register<DashboardViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<TransactionViewModel>();
            SimpleIoc.Default.Register<ConfigurationViewModel>();
            SimpleIoc.Default.Register<SummaryViewModel>();
            // Maps the MahApps dialog interface to its standard coordinator, so any constructor
            // that asks for IDialogCoordinator receives a DialogCoordinator.
            SimpleIoc.Default.Register<IDialogCoordinator, DialogCoordinator>();
            SimpleIoc.Default.Register<DialogViewModel>();
        }

        /// <summary>
        /// Each getter resolves on read, so a view model is created only when first accessed, and
        /// later reads return that same instance.
        /// </summary>
        public MainViewModel MainView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public LoginViewModel LoginView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }

        public TransactionViewModel TransactionView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TransactionViewModel>();
            }
        }

        public CartViewModel CartView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CartViewModel>();
            }
        }

        public CartTotalViewModel CartTotalView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CartTotalViewModel>();
            }
        }

        public ProductsViewModel ProductsView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ProductsViewModel>();
            }
        }

        public CalculatorViewModel CalculatorView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CalculatorViewModel>();
            }
        }

        public DashboardViewModel DashboardView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DashboardViewModel>();
            }
        }

        public SettingsViewModel SettingsView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }

        public ConfigurationViewModel ConfigurationView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ConfigurationViewModel>();
            }
        }

        public SummaryViewModel SummaryView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SummaryViewModel>();
            }
        }

        public DialogViewModel DialogViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DialogViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
