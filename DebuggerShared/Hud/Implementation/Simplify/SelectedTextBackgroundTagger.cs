using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextBackground;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    
}
