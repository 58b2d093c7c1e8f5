/*
 * Bindable shell state for the data extraction window: an image, two info button texts and two
 * action menu labels. Each one raises PropertyChanged through SetProperty only when the value
 * differs.
 */
using System;
using MahApps.Metro.Controls;
using System.Windows.Media.Imaging;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    public partial class Vm_DataExtraction_ShellNav : BindableBase
    {
        /// <summary>
        /// Assigning the same image instance again raises no notification, so bindings refresh only
        /// when a different BitmapImage is assigned.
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

        private string createActionMenu_1_label;
        public string CreateActionMenu_1_Label { get => createActionMenu_1_label; set => SetProperty(ref createActionMenu_1_label, value); }

        private string createActionMenu_2_label;
        public string CreateActionMenu_2_Label { get => createActionMenu_2_label; set => SetProperty(ref createActionMenu_2_label, value); }

    }
}
