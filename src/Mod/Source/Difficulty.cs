/*
 * Defines three difficulty levels as an enum with implicit values.
 */
namespace NooseMod
{
    enum Difficulty
    {
        /// <summary>
        /// Easy is 0, Medium 1 and Hard 2, so comparisons follow declaration order.
        /// </summary>
        Easy, Medium, Hard
    }
}
