using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>
/// Translates the T-SQL that the site's queries use into PostgreSQL, by general text rules.
/// Comments are dropped and string literals set aside first, so that no rule, and no paren
/// matching, looks into them.
/// </summary>
public static class Traducao
{
    const RegexOptions Opcoes = RegexOptions.IgnoreCase;
    static readonly Regex Declaracao = new Regex(@"declare\s+@(\w+)\s+(\w+(?:\s*\(\s*\d+\s*\))?)\s*=\s*@(\w+)\s*;", Opcoes);
    static readonly Regex ForXml = new Regex(@"for\s+xml\s+path\s*\([^)]*\)\s*,\s*type\s*(\))\s*\.\s*value\s*\([^)]*\)", Opcoes);
    static readonly Regex From = new Regex(@"\Gfrom\b", Opcoes);
    static readonly Regex OrderBy = new Regex(@"\Gorder\s+by\b", Opcoes);
    static readonly Regex WithinGroup = new Regex(@"\G\s*within\s+group\s*\(\s*order\s+by\b", Opcoes);
    static readonly Regex Apelido = new Regex(@"\G\s*(as\s+)?\w+", Opcoes);

    public static string Traduz(string tsql)
    {
        var literais = new List<string>();
        string s = SeparaLiterais(tsql, literais);

        // declare @V type = @XP; goes, and each later @V is @XP cast to the declared type.
        var variaveis = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        s = Declaracao.Replace(s, m =>
        {
            variaveis[m.Groups[1].Value] = $"cast(@{m.Groups[3].Value} as {m.Groups[2].Value})";
            return "";
        });
        s = Regex.Replace(s, @"@(\w+)", m => variaveis.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value);

        s = TrocaForXml(s);
        s = TrocaWithinGroup(s);
        s = Regex.Replace(s, @"\bcross\s+apply\b", "cross join lateral", Opcoes);
        s = TrocaOuterApply(s);
        s = TrocaConvert(s);
        s = Regex.Replace(s, @"\bdatetime\b", "timestamp", Opcoes);
        s = Regex.Replace(s, @"\bvarchar\s*\(\s*max\s*\)", "text", Opcoes);
        s = TrocaDistinctComNulos(s);
        s = OrdemDosNulos(s);
        s = TrocaTop(s);

        return Regex.Replace(s, "\u0001(\\d+)\u0002", m => literais[int.Parse(m.Groups[1].Value)]);
    }

    static string SeparaLiterais(string tsql, List<string> literais)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < tsql.Length; i++)
        {
            char c = tsql[i];
            char proximo = i + 1 < tsql.Length ? tsql[i + 1] : '\0';
            if (c == '-' && proximo == '-')
            {
                int fim = tsql.IndexOf('\n', i);
                i = fim < 0 ? tsql.Length : fim - 1;
                sb.Append(' ');
            }
            else if (c == '/' && proximo == '*')
            {
                int fim = tsql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = fim < 0 ? tsql.Length : fim + 1;
                sb.Append(' ');
            }
            else if (c == '\'')
            {
                // A doubled quote stays inside the literal.
                int j = i + 1;
                while (j < tsql.Length && !(tsql[j] == '\'' && (j + 1 == tsql.Length || tsql[j + 1] != '\'')))
                    j += tsql[j] == '\'' ? 2 : 1;
                j = Math.Min(j, tsql.Length - 1);
                literais.Add(tsql.Substring(i, j - i + 1));
                sb.Append('\u0001').Append(literais.Count - 1).Append('\u0002');
                i = j;
            }
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>Index of the ")" that closes the "(" at abre.</summary>
    static int Fecha(string s, int abre)
    {
        for (int i = abre, nivel = 0; i < s.Length; i++)
            if (s[i] == '(')
                nivel++;
            else if (s[i] == ')' && --nivel == 0)
                return i;
        throw new InvalidOperationException("Unbalanced parentheses");
    }

    /// <summary>Index of the "(" that opens the ")" at fecha.</summary>
    static int Abre(string s, int fecha)
    {
        for (int i = fecha, nivel = 0; i >= 0; i--)
            if (s[i] == ')')
                nivel++;
            else if (s[i] == '(' && --nivel == 0)
                return i;
        throw new InvalidOperationException("Unbalanced parentheses");
    }

    /// <summary>Where the level that holds ini ends: its closing ")", a ";" or the end.</summary>
    static int FimDoNivel(string s, int ini)
    {
        for (int i = ini, nivel = 0; i < s.Length; i++)
            if (s[i] == '(')
                nivel++;
            else if (s[i] == ')' && nivel-- == 0 || s[i] == ';' && nivel == 0)
                return i;
        return s.Length;
    }

    /// <summary>First place in [ini, fim) where the keyword stands outside parentheses, or fim.</summary>
    static int AchaNoNivel(string s, Regex palavra, int ini, int fim)
    {
        for (int i = ini, nivel = 0; i < fim; i++)
            if (s[i] == '(')
                nivel++;
            else if (s[i] == ')')
                nivel--;
            else if (nivel == 0 && !char.IsLetterOrDigit(s[i - 1]) && s[i - 1] != '_' && palavra.Match(s, i).Success)
                return i;
        return fim;
    }

    /// <summary>The items of the comma-separated list in [ini, fim), outside parentheses.</summary>
    static List<(int Ini, int Fim)> Itens(string s, int ini, int fim)
    {
        var itens = new List<(int, int)>();
        int nivel = 0, inicio = ini;
        for (int i = ini; i < fim; i++)
            if (s[i] == '(')
                nivel++;
            else if (s[i] == ')')
                nivel--;
            else if (s[i] == ',' && nivel == 0)
            {
                itens.Add((inicio, i));
                inicio = i + 1;
            }
        itens.Add((inicio, fim));
        return itens;
    }

    static IEnumerable<Match> DoFimAoInicio(string s, string padrao)
    {
        return Regex.Matches(s, padrao, Opcoes).Reverse();
    }

    /// <summary>
    /// (select E from R order by O for xml path(''), type).value('.', 'varchar(max)') becomes
    /// (select string_agg(E, '' order by O) from R).
    /// </summary>
    static string TrocaForXml(string s)
    {
        for (Match m; (m = ForXml.Match(s)).Success;)
        {
            int abre = Abre(s, m.Groups[1].Index);
            int ini = Regex.Match(s.Substring(abre), @"^\(\s*select\s+", Opcoes).Length + abre;
            int from = AchaNoNivel(s, From, ini, m.Index);
            int ordem = AchaNoNivel(s, OrderBy, from, m.Index);
            string itens = s.Substring(ini, from - ini).Trim();
            string origem = s.Substring(from, ordem - from).Trim();
            string chaves = ordem < m.Index ? " order by " + s.Substring(ordem + 8, m.Index - ordem - 8).Trim() : "";
            s = s.Substring(0, abre) + $"(select string_agg({itens}, ''{chaves}) {origem})" + s.Substring(m.Index + m.Length);
        }
        return s;
    }

    /// <summary>string_agg(x, s) within group (order by y) becomes string_agg(x, s order by y).</summary>
    static string TrocaWithinGroup(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\bstring_agg\s*\("))
        {
            int fecha = Fecha(s, m.Index + m.Length - 1);
            var grupo = WithinGroup.Match(s, fecha + 1);
            if (!grupo.Success)
                continue;
            int fechaGrupo = Fecha(s, s.IndexOf('(', grupo.Index));
            string chaves = s.Substring(grupo.Index + grupo.Length, fechaGrupo - grupo.Index - grupo.Length);
            s = s.Substring(0, fecha) + " order by" + chaves + ")" + s.Substring(fechaGrupo + 1);
        }
        return s;
    }

    /// <summary>outer apply (...) a becomes left join lateral (...) a on true.</summary>
    static string TrocaOuterApply(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\bouter\s+apply\s*\("))
        {
            int fecha = Fecha(s, m.Index + m.Length - 1);
            var apelido = Apelido.Match(s, fecha + 1);
            int fim = apelido.Index + apelido.Length;
            s = s.Substring(0, m.Index) + "left join lateral (" + s.Substring(m.Index + m.Length, fim - m.Index - m.Length) + " on true" + s.Substring(fim);
        }
        return s;
    }

    /// <summary>
    /// convert(T, x) becomes cast(x as T); with a style, x goes through the database's
    /// convert_estilo first. Innermost first, as each later match lies inside or after it.
    /// </summary>
    static string TrocaConvert(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\bconvert\s*\("))
        {
            int fecha = Fecha(s, m.Index + m.Length - 1);
            var partes = Itens(s, m.Index + m.Length, fecha).Select(p => s.Substring(p.Ini, p.Fim - p.Ini).Trim()).ToList();
            string valor = partes.Count > 2 ? $"convert_estilo({partes[1]}, {partes[2]})" : partes[1];
            s = s.Substring(0, m.Index) + $"cast({valor} as {partes[0]})" + s.Substring(fecha + 1);
        }
        return s;
    }

    /// <summary>
    /// A select distinct with bare null items becomes select distinct on (the other items'
    /// positions): PostgreSQL can then type the nulls from the other branches of a union.
    /// </summary>
    static string TrocaDistinctComNulos(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\bselect\s+distinct\b(?!\s+on\b)"))
        {
            int ini = m.Index + m.Length;
            int from = AchaNoNivel(s, From, ini, FimDoNivel(s, ini));
            var itens = Itens(s, ini, from);
            var posicoes = Enumerable.Range(1, itens.Count)
                .Where(i => !Regex.IsMatch(s.Substring(itens[i - 1].Ini, itens[i - 1].Fim - itens[i - 1].Ini).Trim(), @"^null(\s+as\s+\w+)?$", Opcoes))
                .ToList();
            if (posicoes.Count < itens.Count)
                s = s.Substring(0, ini) + $" on ({string.Join(", ", posicoes)})" + s.Substring(ini);
        }
        return s;
    }

    /// <summary>Every ORDER BY item gets SQL Server's null order: first ascending, last descending.</summary>
    static string OrdemDosNulos(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\border\s+by\b"))
        {
            var itens = Itens(s, m.Index + m.Length, FimDoNivel(s, m.Index + m.Length));
            for (int i = itens.Count - 1; i >= 0; i--)
            {
                string item = s.Substring(itens[i].Ini, itens[i].Fim - itens[i].Ini).TrimEnd();
                if (Regex.IsMatch(item, @"\bnulls\s+(first|last)$", Opcoes))
                    continue;
                int fim = itens[i].Ini + item.Length;
                s = s.Substring(0, fim) + (Regex.IsMatch(item, @"\bdesc$", Opcoes) ? " nulls last" : " nulls first") + s.Substring(fim);
            }
        }
        return s;
    }

    /// <summary>top N in a subquery becomes limit N before the subquery's closing paren.</summary>
    static string TrocaTop(string s)
    {
        foreach (var m in DoFimAoInicio(s, @"\bselect\s+top\s+(\d+)\b"))
        {
            int fim = FimDoNivel(s, m.Index);
            s = s.Substring(0, fim) + $" limit {m.Groups[1].Value} " + s.Substring(fim);
            s = s.Substring(0, m.Index) + "select" + s.Substring(m.Index + m.Length);
        }
        return s;
    }
}
