using System.Text;
using DXP;

namespace Pads.Logic.Exporter
{
    abstract class SchGraphicObject
    {
        public abstract void Write(StringBuilder sb, int dx, int dy);
        
        public abstract Point Location();
    }
}
