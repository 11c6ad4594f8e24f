/*
 * An accordion-style menu in which each image link toggles its own panel, and Expand first
 * collapses whichever item a shared static field records as expanded. Items form a chain through
 * nextSibling, so the constructors must be called last item first, each receiving its already
 * built successor. Opening or closing a panel calls Changed down the chain to restack every later
 * link.
 */
using System;
using System.Windows.Forms;
using SpecopsSoft.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
    class LinkMenuItem
    {
        private readonly ImageLink lnk;
        private readonly Panel itemPanel;
        private readonly bool growDown;
        private readonly LinkMenuItem nextSibling;
        private static LinkMenuItem ExpandedItem = null;

        public LinkMenuItem(ImageLink lnk, Panel pnl, bool growDown, LinkMenuItem nextSibling)
        {
            this.lnk = lnk;
            this.itemPanel = pnl;
            this.growDown = growDown;
            this.nextSibling = nextSibling;
            lnk.Click += new EventHandler(LinkClicked);
        }

        private bool IsExpanded 
        { 
            get 
            {
                return this.itemPanel.Visible;
            } 
        }

        private void LinkClicked(object sender, EventArgs e)
        {
            if (this.IsExpanded)
                Collapse();
            else
                Expand();
        }

        public void Changed(int prevSiblingBottom, bool doGrowDown)
        {
            // The link goes 15 pixels below the previous bottom, so a bottom of 100 gives a top of
            // 115; the recursion then passes this link's bottom to the next item.
            lnk.Top = prevSiblingBottom + 15;
            if (doGrowDown)
                lnk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            else
                lnk.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            if (this.nextSibling != null)
                this.nextSibling.Changed(lnk.Bottom, doGrowDown);
        }

        public void Expand()
        {
            if (ExpandedItem != null)
                ExpandedItem.Collapse();
            lnk.VisibleImage = VisibleImageIndex.image2;
            // The panel sits 12 pixels under its link and starts at the link's LinkLeft.
            itemPanel.Top = lnk.Bottom + 12;
            itemPanel.Left = lnk.LinkLeft;
            itemPanel.Visible = true;
            ExpandedItem = this;

            // Later links stack under the open panel's bottom, not the link's, so they clear the
            // panel.
            if (nextSibling != null)
                nextSibling.Changed(this.itemPanel.Bottom, growDown);
        }

        public void Collapse()
        {
            lnk.VisibleImage = VisibleImageIndex.image1;
            itemPanel.Visible = false;
            // With the panel hidden, siblings stack under the link itself and are always anchored
            // to the top.
            if (nextSibling != null)
                nextSibling.Changed(lnk.Bottom, false);
        }
    }
}
