// Stand-in for the EM2S runtime engine's FendaVia.Em2s.IO namespace (not available as a package).
namespace FendaVia.Em2s.IO;

public class DirectoryFileProvider { }
public class FtpFileProvider { }
public class SftpFileProvider { }
public class WebDavFileProvider { }
