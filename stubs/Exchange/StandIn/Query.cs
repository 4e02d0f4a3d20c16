// Stand-in for the Exchange server's content search (part of the plain stand-in server): it
// evaluates the query syntax that searches send it, both through EWS and the shell. A query is
// clauses joined by " AND "; a clause is one term or "(term OR term ...)"; a term is
// subject:"text", body:"text", from:"address", to:"address" (To, Cc or Bcc),
// received>=yyyy-MM-dd, received<=yyyy-MM-dd or hasattachment:true|false.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ExchangeStandIn
{
    public static class Query
    {
        private static readonly Regex Term = new Regex("^(\\w+)(:|>=|<=)\"?(.*?)\"?$");

        public static bool Matches(MailItem item, string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return true;
            return Regex.Split(query, " AND ").All(clause =>
                clause.Trim().Trim('(', ')').Split(new[] { " OR " }, StringSplitOptions.None).Any(term => MatchesTerm(item, term.Trim())));
        }

        private static bool MatchesTerm(MailItem item, string term)
        {
            Match m = Term.Match(term);
            if (!m.Success)
                throw new ArgumentException("The query term " + term + " is not valid.");
            string value = m.Groups[3].Value;
            switch (m.Groups[1].Value.ToLowerInvariant() + m.Groups[2].Value)
            {
                case "subject:": return Contains(item.Subject, value);
                case "body:": return Contains(item.Body, value);
                case "from:": return Contains(item.From, value);
                case "to:": return Contains(item.To, value) || Contains(item.Cc, value) || Contains(item.Bcc, value);
                case "received>=": return item.Received >= DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "received<=": return item.Received < DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays(1);
                case "hasattachment:": return (item.Attachments.Count > 0) == bool.Parse(value);
                default: throw new ArgumentException("The query property " + m.Groups[1].Value + " is not supported.");
            }
        }

        private static bool Contains(string text, string value)
        {
            return (text ?? "").IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
