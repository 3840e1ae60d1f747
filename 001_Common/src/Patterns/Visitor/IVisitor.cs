namespace Common.Patterns.Visitor
{
	/// <summary>
	/// A visitor that accepts any visitable type.
	/// </summary>
	public interface IVisitor
	{
		void Visit<TVisitable>(TVisitable pObj);
	}

	/// <summary>
	/// A visitor with its own handling for TVisitable.
	/// </summary>
	public interface IVisitor<TVisitable>
	{
		void Visit(TVisitable pObj);
	}

	/// <summary>
	/// A visitable that hands the visitor its base-class part.
	/// </summary>
	public interface IBaseVisitable<TVisitable>
	{
		void BaseAccept(IVisitor pVisitor);
	}
}
