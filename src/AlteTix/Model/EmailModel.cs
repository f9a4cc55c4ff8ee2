/*
 * Plain data holder for a contact message, with an attachment carried as raw bytes in path.
 */
namespace AlteTix.Model
{
    public class EmailModel
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phoneno { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        public byte[] path { get; set; }
        public string Code { get; set; }
    }
}
