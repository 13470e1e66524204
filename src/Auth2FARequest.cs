/*
 * Initial login payload; the email gets the code, the device receives tokens.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.Auth.Identity.Email2FA;

public class Auth2FARequest
{
    [Required]
    [EmailAddress]
    public string Email { get; set; }

    [Required]
    [StringLength(100, MinimumLength = 3)]
    public string Device { get; set; }
}
