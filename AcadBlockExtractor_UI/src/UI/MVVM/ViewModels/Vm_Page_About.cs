/*
 * About page view model registered as a singleton. It exposes an image, two info texts and two
 * view-mode labels, with member names matching the RloPrep shell view model, so the same binding
 * paths fit both.
 */
using System;
using System.Windows.Media.Imaging;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels
{
    public partial class Vm_Page_About : BindableBase
    {
        /// <summary>
        /// Only assignments notify; changing a property on the existing image object raises no
        /// PropertyChanged here.
        /// </summary>
        private BitmapImage dynamicImage;
        public BitmapImage DynamicImage
        {
            get => dynamicImage;
            set
            {
                SetProperty(ref dynamicImage, value);
            }
        }
        private String infoBtn_2_Text;
        public String InfoBtn_2_Text
        {
            get => infoBtn_2_Text;
            set
            {
                SetProperty(ref infoBtn_2_Text, value);
            }

        }

        private String infoBtn_3_Text;
        public String InfoBtn_3_Text
        {
            get => infoBtn_3_Text;
            set
            {
                SetProperty(ref infoBtn_3_Text, value);
            }
        }

        private string viewModesActionMenu_1_label;
        public string ViewModesActionMenu_1_Label { get => viewModesActionMenu_1_label; set => SetProperty(ref viewModesActionMenu_1_label, value); }

        private string viewModesActionMenu_2_label;
        public string ViewModesActionMenu_2_Label { get => viewModesActionMenu_2_label; set => SetProperty(ref viewModesActionMenu_2_label, value); }
    }
}
