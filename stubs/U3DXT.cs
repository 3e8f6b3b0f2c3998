// Stand-in for the iOS plugin's namespace U3DXT.iOS.Native: nothing of it is called, the namespace alone.
namespace U3DXT.iOS.Native { }
