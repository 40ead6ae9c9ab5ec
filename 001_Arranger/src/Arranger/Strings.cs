/*
 * Declares a Strings class that inherits all behaviour from SharedClasses.StringsBase.
 */
namespace Arranger
{
    class Strings : SharedClasses.StringsBase
    {

    }
}
