/*
 * Declares part of directpayout, a BllDisposable subclass with an empty constructor.
 */
using BLL;

namespace directpayout
{
    public partial class directpayout : BllDisposable
    {
        /// <summary>
        /// Only implicitly runs BllDisposable's parameterless constructor.
        /// </summary>
        public directpayout()
        {
        }
    }
}
