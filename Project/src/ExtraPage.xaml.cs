/*
 * Shows which donation level the user holds, lets them buy one, and offers review, share and email
 * feedback actions. On arrival the page picks a pivot tab from the query string and then sets the
 * license panels through LoadProductLicenses. Both purchase handlers run that same method again in
 * their finally blocks. This means the visible panel matches the license state after every store
 * call, whether the call completed, was cancelled or threw.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Project.Resources;
using System;
using System.Windows;
using Windows.ApplicationModel.Store;


namespace Project
{
    public partial class ExtraPage : PhoneApplicationPage
    {
        public ExtraPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The query string must contain "PivotSelectedIndex". If the key is missing, the
            // indexer throws. If the value is not numeric, Convert.ToInt32 throws.
            Pivot.SelectedIndex = Convert.ToInt32(NavigationContext.QueryString["PivotSelectedIndex"]);

            LoadProductLicenses();
        }

        private void LoadProductLicenses()
        {
            // All four elements are hidden first, so each run leaves exactly one of them visible,
            // even when the method is called again after a purchase.
            DonationGoldPanel.Visibility = Visibility.Collapsed;
            DonationPanel.Visibility = Visibility.Collapsed;
            DoDonationPanel.Visibility = Visibility.Collapsed;
            ErrorTextBlock.Visibility = Visibility.Collapsed;

            try
            {
                var productLicenses = CurrentApp.LicenseInformation.ProductLicenses;

                // Premium is checked first, so a user holding both licenses sees only the gold
                // panel.
                if (productLicenses["CalculatorPremium"].IsActive)
                {
                    DonationGoldPanel.Visibility = Visibility.Visible;
                }
                else if (productLicenses["CalculatorStandard"].IsActive)
                {
                    DonationPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    DoDonationPanel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exce)
            {
                // If a license lookup throws, no donation panel is shown and the exception text is
                // displayed in its place.
                ErrorTextBlock.Visibility = Visibility.Visible;
                ErrorTextBlock.Text = exce.ToString();
            }
        }

        private async void DonationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The purchase dialog opens only when the license is not yet active. Otherwise the
                // handler just refreshes the panels.
                if (!(CurrentApp.LicenseInformation.ProductLicenses["CalculatorStandard"].IsActive))
                {
                    // Passing false asks the store not to return a receipt string.
                    await CurrentApp.RequestProductPurchaseAsync("CalculatorStandard", false);
                }
            }
            catch (Exception) { }
            finally
            {
                LoadProductLicenses();
            }
        }

        private async void DonationGoldButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(CurrentApp.LicenseInformation.ProductLicenses["CalculatorPremium"].IsActive))
                {
                    await CurrentApp.RequestProductPurchaseAsync("CalculatorPremium", false);
                }
            }
            catch (Exception) { }
            finally
            {
                LoadProductLicenses();
            }
        }

        private void ReviewButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the review task opens, so it records that the button was
            // tapped, not that a review was submitted.
            App.Data.Reviewed = true;
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            ShareLinkTask shareLinkTask = new ShareLinkTask();
            shareLinkTask.Title = AppResources.ApplicationTitle;
            shareLinkTask.Message = AppResources.S_Feedback_ShareText;
            shareLinkTask.LinkUri = new Uri("http://www.windowsphone.com/s?appid=00000000-0000-0000-0000-000000000000", UriKind.Absolute);
            shareLinkTask.Show();
        }

        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.To = AppResources.S_Email;
            emailComposeTask.Subject = AppResources.ApplicationTitle + " - Feedback";
            emailComposeTask.Show();
        }
    }
}
