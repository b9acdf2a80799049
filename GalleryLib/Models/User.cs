/*
 * Holds the user name reported for an account owner.
 */
namespace GalleryLib.Models
{
    public class User
    {
        public string UserName { get; set; }
    }
}
