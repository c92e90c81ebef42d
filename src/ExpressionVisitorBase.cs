/*
 * Walks a System.Linq.Expressions tree depth first, dispatching each node by NodeType to a virtual
 * Visit method. That method visits the node's children and rebuilds the node only when some child
 * comes back as a different object. Unchanged subtrees are returned as the very same instances, so
 * a caller can compare references to learn whether anything was rewritten. Subclasses override
 * single Visit methods to replace nodes, and the list helpers copy a collection lazily from the
 * first changed element on. Node or binding kinds outside the handled sets throw an exception
 * instead of passing through.
 */
using System;
using System.Linq.Expressions;

/// <summary>
/// The class has no abstract members, so a subclass that overrides nothing returns every supported
/// tree unchanged.
/// </summary>
internal abstract class ExpressionVisitorBase
{
    protected virtual Expression VisitExpression(Expression exp)
    {
        // Null returns null, so an optional child such as a static call's Object or a binary
        // node's missing Conversion comes back equal to the original.
        if (exp == null)
            return exp;
        switch (exp.NodeType)
        {
            // ArrayLength, Quote and TypeAs are grouped with the unary kinds because each is a
            // UnaryExpression.
            case ExpressionType.ArrayLength:
            case ExpressionType.Convert:
            case ExpressionType.ConvertChecked:
            case ExpressionType.Negate:
            case ExpressionType.UnaryPlus:
            case ExpressionType.NegateChecked:
            case ExpressionType.Not:
            case ExpressionType.Quote:
            case ExpressionType.TypeAs:
                return VisitUnary((UnaryExpression)exp);
            // ArrayIndex and Coalesce are binary here and go through VisitBinary.
            case ExpressionType.Add:
            case ExpressionType.AddChecked:
            case ExpressionType.And:
            case ExpressionType.AndAlso:
            case ExpressionType.ArrayIndex:
            case ExpressionType.Coalesce:
            case ExpressionType.Divide:
            case ExpressionType.Equal:
            case ExpressionType.ExclusiveOr:
            case ExpressionType.GreaterThan:
            case ExpressionType.GreaterThanOrEqual:
            case ExpressionType.LeftShift:
            case ExpressionType.LessThan:
            case ExpressionType.LessThanOrEqual:
            case ExpressionType.Modulo:
            case ExpressionType.Multiply:
            case ExpressionType.MultiplyChecked:
            case ExpressionType.NotEqual:
            case ExpressionType.Or:
            case ExpressionType.OrElse:
            case ExpressionType.Power:
            case ExpressionType.RightShift:
            case ExpressionType.Subtract:
            case ExpressionType.SubtractChecked:
                return VisitBinary((BinaryExpression)exp);
            case ExpressionType.TypeIs:
                return VisitTypeBinary((TypeBinaryExpression)exp);
            case ExpressionType.Conditional:
                return VisitConditional((ConditionalExpression)exp);
            case ExpressionType.Constant:
                return VisitConstant((ConstantExpression)exp);
            case ExpressionType.Parameter:
                return VisitParameter((ParameterExpression)exp);
            case ExpressionType.MemberAccess:
                return VisitMemberAccess((MemberExpression)exp);
            case ExpressionType.Call:
                return VisitMethodCall((MethodCallExpression)exp);
            case ExpressionType.Lambda:
                return VisitLambda((LambdaExpression)exp);
            case ExpressionType.New:
                return VisitNew((NewExpression)exp);
            case ExpressionType.NewArrayInit:
            case ExpressionType.NewArrayBounds:
                return VisitNewArray((NewArrayExpression)exp);
            case ExpressionType.Invoke:
                return VisitInvocation((InvocationExpression)exp);
            case ExpressionType.MemberInit:
                return VisitMemberInit((MemberInitExpression)exp);
            case ExpressionType.ListInit:
                return VisitListInit((ListInitExpression)exp);
            // Unlisted kinds, such as Block, Assign or Index, throw. A subclass that supports them
            // must override this method and handle them before delegating.
            default:
                throw new Exception(string.Format("Unhandled expression type: '{0}'", exp.NodeType));
        }
    }

    protected virtual MemberBinding VisitMemberBinding(MemberBinding binding)
    {
        // The switch covers the three MemberBindingType values, so the default case is reached
        // only for a kind outside that enum.
        switch (binding.BindingType)
        {
            case MemberBindingType.Assignment:
                return VisitMemberAssignment((MemberAssignment)binding);
            case MemberBindingType.MemberBinding:
                return VisitMemberMemberBinding((MemberMemberBinding)binding);
            case MemberBindingType.ListBinding:
                return VisitMemberListBinding((MemberListBinding)binding);
            default:
                throw new Exception(string.Format("Unhandled binding type: '{0}'", binding.BindingType));
        }
    }

    protected virtual ElementInit VisitElementInit(ElementInit initializer)
    {
        System.Collections.ObjectModel.ReadOnlyCollection<Expression> arguments = VisitExpressionList(initializer.Arguments);
        // This is a reference comparison, which works because VisitExpressionList returns the same
        // collection when no argument changed.
        if (arguments != initializer.Arguments)
        {
            return Expression.ElementInit(initializer.AddMethod, arguments);
        }
        return initializer;
    }

    protected virtual Expression VisitUnary(UnaryExpression a)
    {
        Expression operand = VisitExpression(a.Operand);
        if (operand != a.Operand)
        {
            // The original Type and Method are passed through, so a rebuilt conversion keeps its
            // target type and operator method.
            return Expression.MakeUnary(a.NodeType, operand, a.Type, a.Method);
        }
        return a;
    }

    protected virtual Expression VisitBinary(BinaryExpression a)
    {
        Expression left = VisitExpression(a.Left);
        Expression right = VisitExpression(a.Right);
        // Conversion is set only for some coalesce nodes and is null otherwise, and
        // VisitExpression returns that null unchanged.
        Expression conversion = VisitExpression(a.Conversion);
        if (left != a.Left || right != a.Right || conversion != a.Conversion)
        {
            // A coalesce with a conversion lambda is rebuilt through Expression.Coalesce, because
            // the MakeBinary overload used below takes no conversion. Other kinds keep their
            // lifting flag and operator method.
            if (a.NodeType == ExpressionType.Coalesce && a.Conversion != null)
                return Expression.Coalesce(left, right, conversion as LambdaExpression);
            else
                return Expression.MakeBinary(a.NodeType, left, right, a.IsLiftedToNull, a.Method);
        }
        return a;
    }

    protected virtual Expression VisitTypeBinary(TypeBinaryExpression a)
    {
        Expression expr = VisitExpression(a.Expression);
        if (expr != a.Expression)
        {
            // The node is rebuilt with the original TypeOperand.
            return Expression.TypeIs(expr, a.TypeOperand);
        }
        return a;
    }

    protected virtual Expression VisitConstant(ConstantExpression c)
    {
        // Constants, like parameters below, are leaves and come back unchanged unless overridden.
        return c;
    }

    protected virtual Expression VisitConditional(ConditionalExpression a)
    {
        Expression test = VisitExpression(a.Test);
        Expression ifTrue = VisitExpression(a.IfTrue);
        Expression ifFalse = VisitExpression(a.IfFalse);
        if (test != a.Test || ifTrue != a.IfTrue || ifFalse != a.IfFalse)
        {
            // The rewritten branches must still share a type, or Expression.Condition throws.
            return Expression.Condition(test, ifTrue, ifFalse);
        }
        return a;
    }

    protected virtual Expression VisitParameter(ParameterExpression p)
    {
        return p;
    }

    protected virtual Expression VisitMemberAccess(MemberExpression a)
    {
        // A static member has a null Expression, which stays null and compares equal.
        Expression exp = VisitExpression(a.Expression);
        if (exp != a.Expression)
        {
            return Expression.MakeMemberAccess(exp, a.Member);
        }
        return a;
    }

    protected virtual Expression VisitMethodCall(MethodCallExpression a)
    {
        Expression obj = VisitExpression(a.Object);
        System.Collections.Generic.IEnumerable<Expression> args = VisitExpressionList(a.Arguments);
        // args is compared by reference with a.Arguments, which is valid because
        // VisitExpressionList hands back the same instance when nothing changed.
        if (obj != a.Object || args != a.Arguments)
        {
            return Expression.Call(obj, a.Method, args);
        }
        return a;
    }

    protected virtual System.Collections.ObjectModel.ReadOnlyCollection<Expression> VisitExpressionList(System.Collections.ObjectModel.ReadOnlyCollection<Expression> v)
    {
        if (v == null)
            return v;
        System.Collections.Generic.List<Expression> list = null;
        // For [a, b, c] where only b becomes b2: at i=0 nothing is copied, and at i=1 the list is
        // created and gets a then b2. At i=2 it gets c, and the result is a new read-only [a, b2,
        // c].
        for (int i = 0, n = v.Count; i < n; i++)
        {
            Expression p = VisitExpression(v[i]);
            if (list != null)
            {
                // After the first change, every later result is added whether it changed or not.
                list.Add(p);
            }
            else if (p != v[i])
            {
                list = new System.Collections.Generic.List<Expression>(n);
                for (int j = 0; j < i; j++)
                {
                    list.Add(v[j]);
                }
                list.Add(p);
            }
        }
        if (list != null)
        {
            // AsReadOnly wraps the new list, so the returned collection differs by reference from
            // v and signals the change.
            return list.AsReadOnly();
        }
        return v;
    }

    protected virtual MemberAssignment VisitMemberAssignment(MemberAssignment a)
    {
        Expression e = VisitExpression(a.Expression);
        if (e != a.Expression)
        {
            return Expression.Bind(a.Member, e);
        }
        return a;
    }

    protected virtual MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding binding)
    {
        System.Collections.Generic.IEnumerable<MemberBinding> bindings = VisitBindingList(binding.Bindings);
        if (bindings != binding.Bindings)
        {
            return Expression.MemberBind(binding.Member, bindings);
        }
        return binding;
    }

    protected virtual MemberListBinding VisitMemberListBinding(MemberListBinding binding)
    {
        System.Collections.Generic.IEnumerable<ElementInit> initializers = VisitElementInitList(binding.Initializers);
        if (initializers != binding.Initializers)
        {
            return Expression.ListBind(binding.Member, initializers);
        }
        return binding;
    }

    /// <summary>
    /// This is the same lazy copy as VisitExpressionList, but it returns the List itself on change
    /// and has no null check, so list must not be null.
    /// </summary>
    protected virtual System.Collections.Generic.IEnumerable<MemberBinding> VisitBindingList(System.Collections.ObjectModel.ReadOnlyCollection<MemberBinding> list)
    {
        System.Collections.Generic.List<MemberBinding> alist = null;
        for (int i = 0, n = list.Count; i < n; i++)
        {
            MemberBinding b = VisitMemberBinding(list[i]);
            if (alist != null)
            {
                alist.Add(b);
            }
            else if (b != list[i])
            {
                alist = new System.Collections.Generic.List<MemberBinding>(n);
                for (int j = 0; j < i; j++)
                {
                    alist.Add(list[j]);
                }
                alist.Add(b);
            }
        }
        if (alist != null)
        {
            return alist;
        }
        return list;
    }

    /// <summary>
    /// This uses the same lazy copy and non-null requirement as VisitBindingList, visiting each
    /// initializer through VisitElementInit.
    /// </summary>
    protected virtual System.Collections.Generic.IEnumerable<ElementInit> VisitElementInitList(System.Collections.ObjectModel.ReadOnlyCollection<ElementInit> list)
    {
        System.Collections.Generic.List<ElementInit> alist = null;
        for (int i = 0, n = list.Count; i < n; i++)
        {
            ElementInit init = VisitElementInit(list[i]);
            if (alist != null)
            {
                alist.Add(init);
            }
            else if (init != list[i])
            {
                alist = new System.Collections.Generic.List<ElementInit>(n);
                for (int j = 0; j < i; j++)
                {
                    alist.Add(list[j]);
                }
                alist.Add(init);
            }
        }
        if (alist != null)
        {
            return alist;
        }
        return list;
    }

    protected virtual Expression VisitLambda(LambdaExpression lambda)
    {
        Expression body = VisitExpression(lambda.Body);
        if (body != lambda.Body)
        {
            // The original delegate type and parameters are kept, so the new body must still fit
            // the delegate's return type.
            return Expression.Lambda(lambda.Type, body, lambda.Parameters);
        }
        return lambda;
    }

    protected virtual NewExpression VisitNew(NewExpression nex)
    {
        System.Collections.Generic.IEnumerable<Expression> args = VisitExpressionList(nex.Arguments);
        if (args != nex.Arguments)
        {
            // Members is carried over when the original constructor call mapped arguments to
            // members, so that mapping survives the rebuild.
            if (nex.Members != null)
                return Expression.New(nex.Constructor, args, nex.Members);
            else
                return Expression.New(nex.Constructor, args);
        }
        return nex;
    }

    protected virtual Expression VisitMemberInit(MemberInitExpression init)
    {
        // VisitNew is typed to return NewExpression, so an override must keep that type for
        // MemberInit to rebuild here.
        NewExpression n = VisitNew(init.NewExpression);
        System.Collections.Generic.IEnumerable<MemberBinding> bindings = VisitBindingList(init.Bindings);
        if (n != init.NewExpression || bindings != init.Bindings)
        {
            return Expression.MemberInit(n, bindings);
        }
        return init;
    }

    protected virtual Expression VisitListInit(ListInitExpression init)
    {
        NewExpression n = VisitNew(init.NewExpression);
        System.Collections.Generic.IEnumerable<ElementInit> initializers = VisitElementInitList(init.Initializers);
        if (n != init.NewExpression || initializers != init.Initializers)
        {
            return Expression.ListInit(n, initializers);
        }
        return init;
    }

    protected virtual Expression VisitNewArray(NewArrayExpression na)
    {
        System.Collections.Generic.IEnumerable<Expression> exprs = VisitExpressionList(na.Expressions);
        if (exprs != na.Expressions)
        {
            if (na.NodeType == ExpressionType.NewArrayInit)
            {
                // na.Type is the array type, and GetElementType recovers the element type for both
                // factories. For NewArrayBounds the visited expressions are the bounds.
                return Expression.NewArrayInit(na.Type.GetElementType(), exprs);
            }
            else
            {
                return Expression.NewArrayBounds(na.Type.GetElementType(), exprs);
            }
        }
        return na;
    }

    protected virtual Expression VisitInvocation(InvocationExpression iv)
    {
        // Arguments are visited before the invoked expression, the reverse of VisitMethodCall's
        // order, which matters to subclasses whose visits have side effects.
        System.Collections.Generic.IEnumerable<Expression> args = VisitExpressionList(iv.Arguments);
        Expression expr = VisitExpression(iv.Expression);
        if (args != iv.Arguments || expr != iv.Expression)
        {
            return Expression.Invoke(expr, args);
        }
        return iv;
    }
}
