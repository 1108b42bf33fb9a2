using BLL;
using initconnect;

namespace directpayout
{
    public partial class directpayout : BllDisposable
    {
        public directpayout()
        {
        }
    }
}
