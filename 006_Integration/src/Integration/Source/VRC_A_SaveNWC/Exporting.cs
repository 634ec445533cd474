using System.Windows.Forms;

namespace ArchiCADUI
{
}
