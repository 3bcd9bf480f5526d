/*
 * Declares an empty Soudure model class with no members or behaviour.
 */
namespace ALROLIN.Models
{
    public class Soudure
    {
    }
}
