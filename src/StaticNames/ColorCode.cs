/*
 * Declares four colour codes, with Green as value zero and the default.
 */
namespace StaticNames
{
    public enum ColorCode
    {
        Green,
        Yellow,
        Red,
        White
    };
}
