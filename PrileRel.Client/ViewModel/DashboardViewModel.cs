/*
 * Defines an empty view model for the dashboard that adds nothing to BaseViewModel.
 */
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.Message;
using PrileRel.Model;
using PrileRel.Service;
using PrileRel.Utils;
using System.Windows;

namespace PrileRel.Client.ViewModel
{
    public class DashboardViewModel : BaseViewModel
    {
        public DashboardViewModel() { }
    }
}
