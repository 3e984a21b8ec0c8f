/*
 * Version-check response that adds nothing to the shared client-version and error fields.
 */
namespace JaltaTra.DataAccessLayer.DTO
{
    public class VersionDTO : BaseDTO
    {
    }
}
