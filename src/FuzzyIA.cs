using UnityEngine;

/// <summary>Classe para conter todas as funções de FuzzyIA usadas no jogo
/// </summary>
public class FuzzyIA
{

    // Função de pertinência asendente (linear)
    public static float FuzzyGrade(float value, float x0, float x1)
    {
        // Linear ramp from 0 at x0 up to 1 at x1; the middle formula is (x - x0) / (x1 - x0), e.g.
        // x0=2, x1=6, value 3 gives 0.25. The bounds must have x1 > x0, or the middle branch
        // divides by zero.
        float ret = 0;
        float x = value;
        if (x <= x0)
            ret = 0;
        else if (x >= x1)
            ret = 1;
        else
            ret = (x / (x1 - x0)) - (x0 / (x1 - x0));
        return ret;
    }

    // Função de pertinência descendente (reverse)
    public static float FuzzyReverseGrade(float value, float x0, float x1)
    {
        // Mirror of FuzzyGrade, going from 1 at x0 down to 0 at x1, computed as (x1 - x) / (x1 -
        // x0). For example, x0=2, x1=6, value 3 gives 0.75.
        float ret = 0;
        float x = value;
        if (x <= x0)
            ret = 1;
        else if (x >= x1)
            ret = 0;
        else
            ret = (-x / (x1 - x0)) + (x1 / (x1 - x0));
        return ret;
    }

    // Função de pertinência triangular
    public static float FuzzyTriangle(float value, float x0, float x1, float x2)
    {
        // Peak of 1 only at exactly x1, and 0 at or outside x0 and x2; this assumes x0 < x1 < x2.
        // Values at or past x2 fall through both inner branches and keep ret = 0.
        float ret = 0;
        float x = value;
        if (x <= x0)
            ret = 0;
        else if (x == x1)
            ret = 1;
        else
        {
            if (x > x0 && x < x1)
                ret = (x / (x1 - x0)) - (x0 / (x1 - x0));
            else if (x < x2)
                ret = (-x / (x2 - x1)) + (x2 / (x2 - x1));
        }
        return ret;
    }

    // Função de pertinência trapezoidal
    public static float FuzzyTrapezoid(float value, float x0, float x1, float x2, float x3)
    {
        // Plateau of 1 on [x1, x2], linear sides on (x0, x1) and (x2, x3), and 0 elsewhere; this
        // assumes x0 < x1 <= x2 < x3. For example, 0,2,4,6 with value 5 gives 0.5.
        float ret = 0;
        float x = value;
        if (x <= x0)
            ret = 0;
        else
        {
            if (x >= x1 && x <= x2)
                ret = 1;
            else
            {
                if (x > x0 && x < x1)
                    ret = (x / (x1 - x0)) - (x0 / (x1 - x0));
                else
                {
                    if (x > x2 && x < x3)
                        ret = (-x / (x3 - x2)) + (x3 / (x3 - x2));
                }
            }
        }
        return ret;
    }

    // Modificador de função 'Muito'
    public static float FuzzyHedgeVery(float value)
    {
        // Squaring keeps 0 and 1 fixed and lowers middle grades, e.g. 0.5 becomes 0.25. Inputs are
        // expected in [0, 1].
        return value * value;
    }

    // Modificador de função 'Nem Muito'
    public static float FuzzyHedgeNotVery(float value)
    {
        // Square root raises middle grades, e.g. 0.25 becomes 0.5. A negative input gives NaN.
        return Mathf.Sqrt(value);
    }

    // Operador lógico de conjunção fuzzy (pode ser alterado conforme prioridade do desenvolvedor)
    // Por exemplo, uma conjunção teria maior eficiencia multiplicando os valores das duas funções
    // sendo assim, precisaria de todas as conjunções acontecerem para ocorrer um valor otimo.
    public static float FuzzyAND(float a, float b)
    {
        return Mathf.Min(a, b);
    }

    // Operador lógico de disjunção fuzzy
    public static float FuzzyOR(float a, float b)
    {
        return Mathf.Max(a, b);
    }

    // Operador lógico de negação fuzzy
    public static float FuzzyNOT(float a)
    {
        return 1f - a;
    }

    // Operador lógico de disjunção probabilística
    public static float FuzzyProbOR(float a, float b)
    {
        // Algebraic sum a + b - ab; for inputs in [0, 1] this already stays in [0, 1], and the
        // clamp bounds inputs outside that range.
        return Mathf.Clamp01(a + b - a * b);
    }

}
