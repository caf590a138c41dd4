/*
 * Provides the one shared home page view model, which exposes the hosted content element with
 * change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BELVEDOR.ThickClient.HomepagePlugin.Models;
using System;
using System.Windows;

namespace BELVEDOR.ThickClient.HomepagePlugin.ViewModels
{
    public class BelvedorHomePageViewModel : ObservableObject, IBelvedorHomePageViewModel
    {

        /// <summary>
        /// Lazy in its default mode creates the instance once, thread-safely, on the first read of
        /// Instance.
        /// </summary>
        private static readonly Lazy<IBelvedorHomePageViewModel> Lazy = new Lazy<IBelvedorHomePageViewModel>(() => new BelvedorHomePageViewModel());

        private FrameworkElement _homePageContent;

        /// <summary>
        /// Gets the singleton instance of the BELVEDORHomePageViewModel class.
        /// </summary>
        public static IBelvedorHomePageViewModel Instance { get { return Lazy.Value; } }


        public FrameworkElement HomePageContent
        {
            get
            {
                return _homePageContent;
            }

            set
            {
                // SetProperty raises PropertyChanged only when the new value differs from the
                // stored one.
                SetProperty(ref _homePageContent, value);
            }
        }
    }
}
