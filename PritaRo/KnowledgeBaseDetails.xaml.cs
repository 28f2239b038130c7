/*
 * Shows one knowledge-base issue: the item passed to the constructor is stored, and its text is
 * copied into the page's entries each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KnowledgeBaseDetails : CustomContentPage
    {
        ForKnowledgeBaseListView knowledgeBaseItem;
        public KnowledgeBaseDetails(ForKnowledgeBaseListView knowledgeBaseItem)
        {
            InitializeComponent();
            this.knowledgeBaseItem = knowledgeBaseItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Fixed is compared without regard to case, so "False" shows "No". Any other value,
            // such as "True" with release "5.2", shows "Fixed in Release: 5.2". Fixed must not be
            // null.
            this.FixedEntry.Text = knowledgeBaseItem.Fixed.ToLower() == "false" ? "No" : "Fixed in Release: " + knowledgeBaseItem.FixedInWhichReleaseName;
            this.ProductsEntry.Text = knowledgeBaseItem.ProductNames;
            this.FoundEntry.Text = knowledgeBaseItem.FoundInWhichReleaseName;
            this.DescriptionEntry.Text = knowledgeBaseItem.Description;
            this.WorkaroundEntry.Text = knowledgeBaseItem.Workaround;
        }
    }
}
