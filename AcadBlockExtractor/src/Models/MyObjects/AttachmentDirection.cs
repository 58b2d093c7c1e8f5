/*
 * Provides a fixed set of shared direction objects, each carrying only an arrow symbol for
 * display.
 */
namespace AcadBlockExtractor.Models.MyObjects

{


    internal class AttachmentDirection { 
        public string Symbol { get; set; }
    }

    /// <summary>
    /// Each field is created once and reused; AttachmentDirection does not override Equals, so two
    /// instances compare equal only by reference.
    /// </summary>
    internal static class AttachmentDirections
    {
        public static readonly AttachmentDirection None = new  AttachmentDirection { Symbol = "" };
        public static readonly AttachmentDirection Left = new  AttachmentDirection { Symbol = "←" };
        public static readonly AttachmentDirection Right = new  AttachmentDirection { Symbol = "→" };
        public static readonly AttachmentDirection Up = new  AttachmentDirection { Symbol = "↑" };
        public static readonly AttachmentDirection Down = new  AttachmentDirection{ Symbol = "↓" };
    }
}
