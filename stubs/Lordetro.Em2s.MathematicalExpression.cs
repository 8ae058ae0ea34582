// Stand-in for the EM2S mathematical expression library (Lordetro.Em2s.MathematicalExpression).
namespace Lordetro.Em2s.MathematicalExpression;

public interface IMathematicalExpressionFactory { }
