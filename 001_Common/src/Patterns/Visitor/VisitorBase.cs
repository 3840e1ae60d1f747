/*
 * Visit sends an object to the subclass's IVisitor<TVisitable>.Visit when the subclass implements
 * that interface for the type argument, and otherwise to VisitDefault, which does nothing.
 * VisitBase passes the visitor to an object's IBaseVisitable<TVisitable>.BaseAccept.
 */
namespace Common.Patterns.Visitor
{
	public abstract class VisitorBase : IVisitor
	{
		protected virtual void VisitBase<TVisitable>(TVisitable pObj)
		{
            IBaseVisitable<TVisitable> lBaseVisitableObj = pObj as IBaseVisitable<TVisitable>;

			if (lBaseVisitableObj != null)
			{
				lBaseVisitableObj.BaseAccept(this);
			}
		}
        /// <summary>
        /// Default implementation used if this instance does not implement IVisitor{TVisitable}
        /// </summary>
		protected virtual void VisitDefault<TVisitable>(TVisitable pObj)
		{
		}

		public virtual void Visit<TVisitable>(TVisitable pObj)
		{            
			// TVisitable is the compile-time type at the call site, so an object passed through a
			// base-typed variable is dispatched by that base type.
			IVisitor<TVisitable> lVisitor = this as IVisitor<TVisitable>;
			if (lVisitor == null)
			{
				this.VisitDefault<TVisitable>(pObj);
				return;
			}
			lVisitor.Visit(pObj);
		}
	}
}
