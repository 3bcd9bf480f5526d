/*
 * Declares an empty Intervention model class with no members or behaviour.
 */
namespace ALROLIN.Models
{
    public class Intervention
    {
    }
}
