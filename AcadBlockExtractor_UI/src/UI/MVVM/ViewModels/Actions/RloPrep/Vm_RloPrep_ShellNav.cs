/*
 * Bindable shell state for the RloPrep window: an image, two info button texts and two view-mode
 * menu labels, all notifying through SetProperty.
 */
using System;
using MahApps.Metro.Controls;
using System.Windows.Media.Imaging;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    public partial class Vm_RloPrep_ShellNav : BindableBase
    {
        /// <summary>
        /// Assigning the same image instance again raises no notification.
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

        /// <summary>
        /// The other shell view models name their menu labels CreateAction; this one uses
        /// ViewModes, so bindings must use these names.
        /// </summary>
        public string ViewModesActionMenu_1_Label
        {
            get => viewModesActionMenu_1_label;
            set => SetProperty(ref viewModesActionMenu_1_label, value);
        }

        private string viewModesActionMenu_2_label;

        public string ViewModesActionMenu_2_Label
        {
            get => viewModesActionMenu_2_label;
            set => SetProperty(ref viewModesActionMenu_2_label, value);
        }
    }
}
