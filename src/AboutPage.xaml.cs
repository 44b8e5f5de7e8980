/*
 * Handles two application-bar buttons on the about page: one returns to the previous page through
 * the navigation service, and the other opens the store's review screen for this app.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace midano
{
    public partial class AboutPage : PhoneApplicationPage
    {

        public AboutPage()
        {
            InitializeComponent();
        }


        private void btnHome_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
        private void btnReview_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask review = new MarketplaceReviewTask();
            review.Show();
        }

    }
}
