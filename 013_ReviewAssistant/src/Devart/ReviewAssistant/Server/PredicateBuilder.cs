/*
 * Builds LINQ predicate expression trees that can be combined step by step, starting from a
 * constant true or false lambda and joining further predicates with AndAlso or OrElse.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Devart.ReviewAssistant.Server
{
  public static class PredicateBuilder
  {
    public static Expression<Func<T, bool>> True<T>()
    {
      ParameterExpression param = Expression.Parameter(typeof(T), "pred");
      return Expression.Lambda<Func<T, bool>>(Expression.Constant(true), param);
    }

    public static Expression<Func<T, bool>> False<T>()
    {
      ParameterExpression param = Expression.Parameter(typeof(T), "pred");
      return Expression.Lambda<Func<T, bool>>(Expression.Constant(false), param);
    }

    /// <summary>
    /// The query argument is not read; it lets T be inferred from an existing query, as in
    /// True(users).
    /// </summary>
    public static Expression<Func<T, bool>> True<T>(IQueryable<T> query)
    {
      ParameterExpression param = Expression.Parameter(typeof(T), "pred");
      return Expression.Lambda<Func<T, bool>>(Expression.Constant(true), param);
    }

    public static Expression<Func<T, bool>> False<T>(IQueryable<T> query)
    {
      ParameterExpression param = Expression.Parameter(typeof(T), "pred");
      return Expression.Lambda<Func<T, bool>>(Expression.Constant(false), param);
    }

    /// <summary>
    /// expr2 is invoked on expr1's parameter, so the result stays one lambda over that parameter;
    /// e.g. False&lt;int&gt;().Or(x =&gt; x &gt; 5) gives pred =&gt; false || Invoke(x =&gt; x &gt;
    /// 5, pred).
    /// </summary>
    public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                  Expression<Func<T, bool>> expr2)
    {
      InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
      return Expression.Lambda<Func<T, bool>>
          (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
    }

    /// <summary>
    /// Same pattern with AndAlso, so True&lt;T&gt;() is the neutral start for an And chain, as
    /// False&lt;T&gt;() is for an Or chain.
    /// </summary>
    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                   Expression<Func<T, bool>> expr2)
    {
      InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
      return Expression.Lambda<Func<T, bool>>
          (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
    }
  }
}
