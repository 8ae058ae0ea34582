// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Entities namespace (not available as a package).
namespace FendaVia.Em2s.Entities;

public interface IEntityAdditionalInformationProvider { }
public interface IEntityService { }
public interface IEntityStore { }
public class EntityAdditionalInformationProvider : IEntityAdditionalInformationProvider { }
public class EntityService : IEntityService { }
public class EntityServiceCache { }
public class OrganizationalEntity : EntityBase { }
public class Site : EntityBase { }
