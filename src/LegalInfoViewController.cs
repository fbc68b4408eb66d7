/*
 * Shows a legal-information screen: a label whose text comes from a localization lookup, a
 * scrollable text view, and a button that opens a localized web address. ViewDidLoad fills the
 * texts. ViewDidAppear hides the navigation bar. Back hands control to xamApp.DisplayGeneralHome,
 * but only when the controller sits in a navigation controller. Every layout pass also resets a
 * stored "DefaultMobileRegistrationScreen" flag to false.
 */
using Foundation;
using System;
using UIKit;
using CoreGraphics;
using MobnathCore;

namespace VELSARA
{
    /// <summary>
    /// Register exposes the class to Objective-C under this name, so a storyboard or nib can create
    /// it and wire the outlets and actions below.
    /// </summary>
    [Register ("LegalInfoViewController")]
    public class LegalInfoViewController : UIViewController
    {
        /// <summary>
        /// Outlets are set by the runtime when the view loads. They are null before that and after
        /// ReleaseDesignerOutlets.
        /// </summary>
        [Outlet]
        UIButton btnBack { get; set; }

        [Outlet]
        UIButton btnLink { get; set; }

        [Outlet]
        NSLayoutConstraint constraintContentViewHeight { get; set; }

        [Outlet]
        UILabel labInfo { get; set; }

        [Outlet]
        UITextView txtInfo { get; set; }

        public override void ViewDidLoad()
        {
            
            base.ViewDidLoad();

            this.SetBackBtn();

            // Perform any additional setup after loading the view, typically from a nib.
            this.labInfo.Text = MobileAeroCore.Core.Context.Locals.Get("MenuIntroLegalInfoLabDesc");

            this.txtInfo.Text = I18n.MenuIntroLegalInfoTxtLinkDesc;

            this.txtInfo.LayoutManager.AllowsNonContiguousLayout = false;

            // The localized title is upper-cased and set for the Normal state, which UIKit also
            // uses for states that have no title of their own.
            this.btnLink.SetTitle(I18n.MenuIntroLegalInfoBtnLinkDesc.ToUpper(), UIControlState.Normal);

            // The text is shown from its top. AllowsNonContiguousLayout is turned off just above so
            // that the layout is complete when this offset is applied.
            this.txtInfo.SetContentOffset(new CGPoint(0, 0), false);
        }

        [Action("OnBtnLinkClicked:")]
        private void OnBtnLinkClicked(NSObject sender)
        {
            // The address is the localized MenuIntroLegalInfoWebURI string, handed to the system
            // to open.
            UIApplication.SharedApplication.OpenUrl(new NSUrl(I18n.MenuIntroLegalInfoWebURI));
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();

            // ViewDidLayoutSubviews can run many times, so the store is written only when the flag
            // does not already read false.
            if (UserdataStore.GetBool("DefaultMobileRegistrationScreen") != false)
                UserdataStore.PutBool("DefaultMobileRegistrationScreen", false);
        }

        private void SetBackBtn()
        {
            var logo = new UIImageView(UIImage.FromBundle("iWind_Logo.png"));
            logo.Frame = new CoreGraphics.CGRect(0, 0, 16f, 16f);

            UIBarButtonItem item = new UIBarButtonItem(logo);
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            this.SetBackBtn();
        }

        public override void WillMoveToParentViewController(UIViewController parent)
        {
            base.WillMoveToParentViewController(parent);
        }

        public override void ViewDidAppear(bool animated)
        {
            // The bar is hidden without animation, once the view is on screen.
            NavigationController?.SetNavigationBarHidden(true, false);
            base.ViewDidAppear(animated);
        }

        [Action("OnBtnBackClicked:")]
        private void OnBtnBackClicked(NSObject sender)
        {
            // Outside a navigation controller the tap does nothing.
            if (NavigationController != null)
            {
                xamApp.DisplayGeneralHome();
            }
        }

        /// <summary>
        /// Each outlet that is still set is disposed and then set to null, so a second call finds
        /// nulls and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnBack != null) {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnLink != null) {
                btnLink.Dispose();
                btnLink = null;
            }

            if (constraintContentViewHeight != null) {
                constraintContentViewHeight.Dispose();
                constraintContentViewHeight = null;
            }

            if (labInfo != null) {
                labInfo.Dispose();
                labInfo = null;
            }

            if (txtInfo != null) {
                txtInfo.Dispose();
                txtInfo = null;
            }
        }
	}
}
