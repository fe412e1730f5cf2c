/*
 * Image traits as distinct bit values, so 4 | 64 = 68 marks a managed x64 image.
 */
namespace DebuggerShared.Services.Debugger
{
	public enum IMAGEINFO_TYPE
	{
		IMAGEINFO_CONSOLE_APPLICATION = 1,
		IMAGEINFO_NATIVE_APPLICATION = 2,
		IMAGEINFO_MANAGED_APPLICATION = 4,
		IMAGEINFO_INTEROP_APPLICATION = 8,
		IMAGEINFO_ANYCPU_PLATFORM = 16,
		IMAGEINFO_X86_PLATFORM = 32,
		IMAGEINFO_X64_PLATFORM = 64
	}
}
