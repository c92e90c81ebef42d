/// <summary>
/// Emits a filter clause when the query context has an alias or a join clause. It writes a
/// resource-loaded prefix, then a quoted alias comparison, then the join condition through
/// VisitPredicateOperand.
/// </summary>
internal sealed class WhereStage : SphinxQueryTranslator
{
    protected override void Prepare()
    {
        if (!HasFilter(Options()))
            return;

        Output().Append(StringResourceLoader.GetString(1263353075));
        AppendAliasFilter(Options());
        if (Options().GetJoinClause() != null)
            VisitPredicateOperand(Options().GetJoinClause().GetCondition());
    }

    private void AppendAliasFilter(QueryContext context)
    {
        if (string.IsNullOrEmpty(context.GetAlias()))
            return;

        Output().Append(StringResourceLoader.GetString(1263352838) + StringQuoting.QuoteLiteral(context.GetAlias()) + StringResourceLoader.GetString(1263356102));
        if (context.GetJoinClause() != null)
            Output().Append(StringResourceLoader.GetString(1263352853));
    }

    private static bool HasFilter(QueryContext context)
    {
        // A join alone is enough to emit the clause even when the alias is empty, and then no
        // alias comparison is written.
        if (context.GetJoinClause() != null)
            return true;
        return !string.IsNullOrEmpty(context.GetAlias());
    }
}
