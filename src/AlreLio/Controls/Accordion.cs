/*
 * Builds a collapsible list from AccordionSource entries. DataBind turns each entry into a header
 * AccordionButton followed by a hidden ContentView in one StackLayout. The shared click handler
 * then toggles the content that each button carries in AssosiatedContent. Nothing shows until
 * DataBind is called after construction.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AlreLio.Controls
{
    /// <summary>
    /// Stacks a header button per section, each followed by its content. A header tap shows or
    /// hides its content; every section starts collapsed.
    /// </summary>
    public class Accordion : ContentView
    {
        List<AccordionSource> mDataSource;

        public StackLayout mMainLayout;

        public Accordion(List<AccordionSource> dataSource)
        {
            mDataSource = dataSource;
            mMainLayout = new StackLayout { Spacing = 1 };
            Content = mMainLayout;
        }

        public void DataBind()
        {
            // Cleared first so that calling DataBind again rebuilds the sections instead of
            // appending duplicates, and every section returns to collapsed.
            mMainLayout.Children.Clear();
            foreach (AccordionSource source in mDataSource)
            {
                var content = new ContentView { Content = source.ContentItems, IsVisible = false };
                var header = new AccordionButton
                {
                    Text = source.HeaderText,
                    TextColor = source.HeaderTextColor,
                    BackgroundColor = source.HeaderBackGroundColor,
                    Expand = false,
                    AssosiatedContent = content
                };
                header.Clicked += OnAccordionButtonClicked;
                mMainLayout.Children.Add(header);
                // Header and content are added in pairs, so the children alternate header,
                // content.
                mMainLayout.Children.Add(content);
            }
        }

        void OnAccordionButtonClicked(object sender, EventArgs e)
        {
            var header = (AccordionButton)sender;
            // Expand is the button's own state; flipping it and copying it to visibility keeps the
            // two in step.
            header.Expand = !header.Expand;
            header.AssosiatedContent.IsVisible = header.Expand;
        }
    }
}
