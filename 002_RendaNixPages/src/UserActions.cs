/*
 * Holds one recipient row for the list page: identity fields plus one real contact value, with the
 * other two set to "Not Available".
 */
namespace RendaNix.Pages
{
    public class UserActions
    {
        public UserActions()
        {
        }
        public string Address { get; set; }
        public string ClientId { get; set; }
        public string DisplayName { get; set; }
        public string RecordNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
    }
}
