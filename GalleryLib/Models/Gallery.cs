/*
 * Describes a saved gallery as a SQLite row. Colour and the show-name flag are kept in plain
 * columns and exposed through wrapper properties that the table ignores.
 */
using SQLite;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GalleryLib.Models
{
    public class Gallery
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Ignore]
        public Source Source { get; set; }
        public string Name { get; set; }
        public int FrameSize { get; set; }
        public string ActualBackgroundColor { get; set; } 
        [Ignore]
        public Color BackgroundColor 
        { 
            get
            {
                // A row with no stored colour is shown as white.
                if (ActualBackgroundColor == null)
                    return Color.White;
                return Color.FromHex(ActualBackgroundColor);
            }
            set { ActualBackgroundColor = value.GetHexString(); } 
        }
        /// <summary>
        /// Stored as 1 for true and 0 for false; ShowName reads any other value as false.
        /// </summary>
        public int ActualShowName { get; set; } 
        [Ignore]
        public bool ShowName { get => ActualShowName == 1; set => ActualShowName = value ? 1 : 0; }
    }
}
