// Names the code uses for types it holds under another name: the native imports stand in Module1, the window handle in HWND__ (002).
global using NativeMethods = global::Module1;
global using WindowHandle = global::HWND__;
