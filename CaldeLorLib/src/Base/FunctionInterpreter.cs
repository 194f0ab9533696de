/*
 * Evaluates an arithmetic text such as "3+x*(2.5-y)" with variables given by name. The constructor
 * splits the text once into a token array of numbers, variable or function names, and operator or
 * parenthesis characters. GetResultAsDouble then walks that array by recursive descent:
 * Form_expression handles + and -, Form_term handles * and /, and Form_factor handles numbers,
 * variables, parentheses and Sqrt. They share the read position, the current token and the
 * parameter table, so evaluations on one instance must not overlap. Validate only checks the token
 * array and can be called without evaluating.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CaldeLor.Lib.Base;
/// <summary>
/// Interprets an arithmetic function with variables.
/// </summary>
/// <param name="function">The function text.</param>
public class FunctionInterpreter(string function)
{
    /// <summary>
    /// Parsing numbers with this culture makes '.' the decimal separator whatever the machine's
    /// culture is.
    /// </summary>
    private static readonly CultureInfo CultureInfo_en_US = new("en-US");
    /// <summary>
    /// Tokens are built once here and reused by every evaluation, which only moves the index over
    /// them.
    /// </summary>
    private readonly object[] _Token = CreateTokenQueue(function);
    private int _TokenIndex = 0;
    private object? _CurrentToken = null;
    private IDictionary<string, object> _Parameter = new Dictionary<string, object>();

    /// <summary>
    /// Sim the function and giving the result as <see cref="double"/>
    /// </summary>
    /// <param name="parameter">The values of the variables by name.</param>
    /// <returns>The result.</returns>
    /// <exception cref="MsgException">The function is not valid.</exception>
    /// <remarks>
    /// Example:
    /// <code>
    /// var result = new FunctionInterpreter("3+5*(5-7*8)").GetResultAsDouble(new Dictionary&lt;string, object&gt;());
    /// </code>
    /// </remarks>
    public double GetResultAsDouble(IDictionary<string, object> parameter)
    {
        double args;

        _Parameter = parameter;
        // Starts at -1 so that the first Form_scan loads token 0 into _CurrentToken.
        _TokenIndex = -1;
        args = 0;
        Form_scan();
        Form_expression(ref args);
        // A token left after a complete expression, such as the second 3 in "3 3", means trailing
        // input that the grammar cannot use.
        if (_CurrentToken != null)
        {
            throw new MsgException("Unzulässiges Zeichen.");
        }
        return args;
    }
    /// <summary>
    /// Parses [sign] term {(+|-) term}. A leading sign applies only to the first term: "-2*3" gives
    /// -(2*3) = -6, while "-2+3" gives -2 + 3 = 1.
    /// </summary>
    private void Form_expression(ref double zahl)
    {
        double arg1;
        bool weiter;
        object? currToken;

        arg1 = 0;
        weiter = true;
        currToken = _CurrentToken;
        switch (currToken)
        {
            case '+':
                {
                    Form_scan();
                    Form_term(ref arg1);
                    zahl = arg1;
                    break;
                }
            case '-':
                {
                    Form_scan();
                    Form_term(ref arg1);
                    zahl = -1 * arg1;
                    break;
                }
            default:
                Form_term(ref arg1);
                zahl = arg1;
                break;
        }
        do
        {
            arg1 = 0;
            currToken = _CurrentToken;
            switch (currToken)
            {
                case '+':
                    {
                        Form_scan();
                        Form_term(ref arg1);
                        zahl += arg1;
                        break;
                    }
                case '-':
                    {
                        Form_scan();
                        Form_term(ref arg1);
                        zahl -= arg1;
                        break;
                    }
                default:
                    weiter = false;
                    break;
            }
        }
        while (weiter);
    }

    /// <summary>
    /// Parses factor {(*|/) factor}, so * and / bind tighter than + and -. For "3+5*2",
    /// Form_expression gets 3, then this method returns 10, giving 13.
    /// </summary>
    private void Form_term(ref double zahl)
    {
        double arg1;
        bool weiter;

        arg1 = 0;
        weiter = true;
        Form_factor(ref arg1);
        zahl = arg1;
        arg1 = 0;
        do
        {
            var currToken = _CurrentToken;
            switch (currToken)
            {
                case '*':
                    {
                        Form_scan();
                        Form_factor(ref arg1);
                        zahl *= arg1;
                        break;
                    }
                case '/':
                    {
                        Form_scan();
                        Form_factor(ref arg1);
                        // An exact zero divisor throws a MsgException instead of producing
                        // infinity.
                        if (arg1 == 0)
                        {
                            throw new MsgException("Division durch Null.");
                        }
                        zahl /= arg1;
                        break;
                    }
                default:
                    weiter = false;
                    break;
            };
        }
        while (weiter);
    }

    /// <summary>
    /// Each branch consumes its token with Form_scan before returning, so the caller sees the token
    /// that follows the factor.
    /// </summary>
    private void Form_factor(ref double zahl)
    {
        double arg1;

        arg1 = 0;

        if (_CurrentToken is int intToken)
        {
            zahl = intToken;
            Form_scan();
            return;
        }

        if (_CurrentToken is double doubleToken)
        {
            zahl = doubleToken;
            Form_scan();
            return;
        }

        if (_CurrentToken is string curr)
        {
            // A name is looked up in the parameters first, so a parameter called "Sqrt" hides the
            // function. An unknown name yields null and goes on to the switch below.
            if (Var_aus_tab(curr) is var curVar and not null)
            {
                if (curVar is int intVar)
                {
                    zahl = intVar;
                    Form_scan();
                    return;
                }
                if (curVar is double doubleVar)
                {
                    zahl = doubleVar;
                    Form_scan();
                    return;
                }
                // Raised when the name exists but its value is neither int nor double, for example
                // a string.
                throw new MsgException("Variable " + curr + " nicht vorhanden.");
            }
        }

        switch (_CurrentToken)
        {
            case '(':
                Form_scan();
                Form_expression(ref arg1);
                zahl = arg1;
                // Without a current token, or with any token other than ')', the group is
                // unclosed.
                if (_CurrentToken?.Equals(')') ?? false)
                {
                    Form_scan();
                    return;
                }
                throw new MsgException(") erwartet.");
            case "Sqrt":
                if (Form_scan()?.Equals('(') == false)
                {
                    throw new MsgException("( erwartet.");
                }
                Form_scan();
                Form_expression(ref arg1);
                // The argument is checked before Math.Sqrt, which would otherwise return NaN.
                if (arg1 < 0)
                {
                    throw new MsgException("Wurzel aus negativer Zahl.");
                }
                zahl = System.Math.Sqrt(arg1);
                if (_CurrentToken?.Equals(')') ?? false)
                {
                    Form_scan();
                    return;
                }
                throw new MsgException(") erwartet.");
            default:
                throw new MsgException("Unzulässiges Zeichen.");
        }
    }
    /// <summary>
    /// Past the last token, the current token becomes null. That matches no case in the parser and
    /// so acts as the end of input.
    /// </summary>
    private object? Form_scan()
    {
        if (++_TokenIndex < _Token.Length)
        {
            _CurrentToken = _Token[_TokenIndex];
        }
        else
        {
            _CurrentToken = null;
        }
        return _CurrentToken;
    }
    private object? Var_aus_tab(string varname)
    {
        if (_Parameter.TryGetValue(varname, out var value))
        {
            return value;
        }
        return null;
    }
    /// <summary>
    /// Validates the syntax of the function.
    /// </summary>
    /// <param name="msg">The error message, empty if valid.</param>
    /// <returns><see langword="true"/> if the function is valid.</returns>
    public bool Validate(out string msg)
    {
        // Counts '(' as +1 and ')' as -1 over all tokens. Only the final sum is checked, so "(1+2"
        // ends at 1 and fails, while the order of the parentheses is not checked.
        var klammerZaehler = 0;

        msg = string.Empty;

        foreach (var token in _Token)
        {
            if (token is char ch)
            {
                switch (ch)
                {
                    case '(': klammerZaehler++; break;
                    case ')': klammerZaehler--; break;
                    default: break;
                }
            }
        }
        if (klammerZaehler != 0)
        {
            msg = "Klammern ungleich vorhanden.";
        }
        return string.IsNullOrEmpty(msg);
    }

    private static object[] CreateTokenQueue(string function)
    {
        // Space and tab only separate tokens and are dropped. The other delimiters become char
        // tokens.
        static bool IsDelimiter(char ch) => "\t +-*/()".Contains(ch);
        var token = new List<object>();
        var sb = string.Empty;

        // The appended space is a delimiter, so the last word is flushed into the list like every
        // other word.
        function += ' ';
        foreach (char ch in function)
        {
            if (IsDelimiter(ch))
            {
                if (!string.IsNullOrEmpty(sb))
                {
                    // Double parsing is tried first, so "3" becomes the double 3.0. A word that is
                    // not a number, such as "x" or "Sqrt", is kept as a string.
                    if (double.TryParse(sb, CultureInfo_en_US, out var dblval))
                    {
                        token.Add(dblval);
                    }
                    else if (int.TryParse(sb, out var intval))
                    {
                        token.Add(intval);
                    }
                    else
                    {
                        token.Add(sb);
                    }
                    sb = string.Empty;
                }
                if (!char.IsWhiteSpace(ch))
                {
                    token.Add(ch);
                }
            }
            else
            {
                sb += ch;
            }
        }
        return token.ToArray();
    }
    /// <summary>
    /// Get the token as space separatet <see cref="string"/>.
    /// </summary>
    public override string ToString()
    {
        // Each token is joined with its own ToString, so "3+x" is shown as "3 + x".
        return string.Join(' ', _Token);
    }
}
