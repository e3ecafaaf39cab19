namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents a user found by username.
/// </summary>
public class UserApiModel
{
}
