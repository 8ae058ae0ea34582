// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ServiceModel.Publication.AspNetCore namespace (not available as a package).
using Microsoft.AspNetCore.Mvc;

namespace FendaVia.Em2s.ServiceModel.Publication.AspNetCore;

public class PublicationController : ControllerBase { }
