// Stand-in for the EM2S database infrastructure library (Lordetro.Em2s.Application.Database): a marker type only.
namespace Lordetro.Em2s.Application.Database;

public class Em2sInfrastructure { }
