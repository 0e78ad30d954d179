/*
 * Minimal user record of an id and a username.
 */
namespace WorkfloPlus.Core.WebApi.Workflows.DataContracts
{
    public class User
    {
        public string UserId { get; set; }

        public string Username { get; set; }
    }
}
