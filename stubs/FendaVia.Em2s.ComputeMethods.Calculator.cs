// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ComputeMethods.Calculator namespace (not available as a package).
namespace FendaVia.Em2s.ComputeMethods.Calculator;

public class InstantMathematicalExpressionCalculator { public string Expression { get; set; } }
public class PeriodicMathematicalExpressionCalculator { public string Expression { get; set; } }
