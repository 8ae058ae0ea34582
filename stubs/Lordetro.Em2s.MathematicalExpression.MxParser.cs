// Stand-in for the EM2S mXparser-based expression library (Lordetro.Em2s.MathematicalExpression.MxParser).
namespace Lordetro.Em2s.MathematicalExpression.MxParser;

public class MxParserMathematicalExpressionFactory : IMathematicalExpressionFactory { }
