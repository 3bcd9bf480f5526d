/*
 * Declares an empty Meulage model class with no members or behaviour.
 */
namespace ALROLIN.Models
{
    public class Meulage
    {
    }
}
