using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Security.Permissions;
using Microsoft.Win32;
