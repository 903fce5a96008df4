#region " Using directives "

using System;
using System.Xml;
using System.Windows;
using dalnetix.Core.Extension;
using dalnetix.UI.Extension;
using System.Collections.Generic;

#endregion

namespace	dalnetix.UI.Frame
{
	/// <summary>
	/// Pages through a list of T one item at a time, using the left and right arrows of a selector.
	/// </summary>
	public abstract class	CTextListFrame<T> :
			CTextFrame
	{
		#region " Locals "

		private		CQuadSubControl			selector		= null;
		private		List<T>					items			= null;
		private		T						item			= default(T);

		private		int						position		= 0;

		#endregion

		#region " Public procedures "

		/// <summary>
		/// The shared data is set by LoadDesignData. The base receives whatever data holds at
		/// construction time.
		/// </summary>
		public CTextListFrame() : base(data)
		{
		}

		#endregion
		#region " Inherited procedures "

		//====================================================
		/// <summary>
		/// Loads some data that is common to (almost)
		/// all the derived instances.
		/// </summary>
		/// <param name="xml">Root element. Here you may
		/// find element, style and some optional nested data.</param>
		public	static	new	void	LoadDesignData(XmlReader xml)
		{
			// Only the first call loads. Later calls with other XML are ignored.
			if(data == null)
				data = new Data(xml);
		}

		//====================================================
		/// <summary>
		/// Starts this instance.
		/// </summary>
		/// <see cref="clear"/>
		/// <param name="onFinish">What to do after a transition.</param>
		/// <param name="onAction1">What to do on action 1.</param>
		/// <param name="onAction2">What to do on action 2.</param>
		public	virtual	void	run(CQuadSubControl.DelegateOnClick onFinish, Action<Point> onAction1, Action<Point> onAction2)
		{
			// onFinish is not given to the base. The selector receives it and raises it.
			base.run(null, onAction1, onAction2);

			try
			{
				if(this.Title != null)
				{
					this.Title.Disable();
				}

				// A new selector is created on each run. clear removes it from Children and drops
				// it.
				selector = new CQuadSubControl();
				this.Children.Add(selector);
				
				selector.run(OnPreviousItem, OnNextItem, null, onFinish);

				selector.Top(0);
			}
			catch (Exception exception)
			{
				CLog.logError(this.GetType().FullName, exception);
			}
		}

		//====================================================
		/// <summary>
		/// Clears this instance.
		/// </summary>
		public	override	void	clear()
		{
			try
			{
				if(this.selector != null)
				{
					selector.clear();
					this.Children.Remove(selector);
					selector = null;
				}
			}
			catch (Exception exception)
			{
				CLog.logError(this.GetType().FullName, exception);
			}
			finally
			{
				// Runs in finally, so the base cleanup happens even if removing the selector
				// throws.
				base.clear();
			}
		}

		#endregion

		#region " Overrided procedures "

		//====================================================
		/// <summary>
		/// Programs the container to contain given list with a given position.
		/// </summary>
		/// <param name="items">The async-const list.</param>
		/// <param name="position">The currentPosition in the container.</param>
		public virtual void Show(List<T> items, int position)
		{
			this.items = items;

			this.position = position;

			// position must be within 0..items.Count-1, or this indexer throws.
			this.item = items[position];

			// Needs the selector created by run, because AdjustNavigation writes to it.
			AdjustNavigation();
		}

		public override void Hide()
		{
		    this.items = null;

		    this.position = 0;
		}

		//====================================================
		/// <summary>
		/// Adjusts the actions buttons taking into account
		/// the current position in the list.
		/// </summary>
		protected override void AdjustNavigation()
		{
			base.AdjustNavigation();

			// With 3 items: at 0 only right is active, at 2 only left is active, and with one item
			// both are off.
			selector._leftActive	= this.position >0;
			selector._rightActive	= this.position < items.Count - 1;
		}

		#endregion

		#region " Private procedures "

		//====================================================
		private		void	OnNextItem()
		{
			// The bounds are checked again here, so position stays in range whatever state the
			// selector arrows are in.
			if(this.position < items.Count - 1)
			{
				this.position++;
				View();
			}
		}

		//====================================================
		private		void	OnPreviousItem()
		{
			if (this.position > 0)
			{
				this.position--;
				View();
			}
		}

		#endregion

		#region " Properties "

		//====================================================
		protected	CQuadSubControl		Selector
		{
			get{return this.selector;}
			private	set{this.selector=value;}
		}

		//====================================================
		protected	List<T>				Items
		{
			get{return this.items;}
			set{this.items=value;}
		}
		
		//====================================================
		protected	virtual		T	Item
		{
			get{return this.item;}
			set{this.item=value;}
		}

		//====================================================
		protected	int					Position
		{
			get{return this.position;}
			set{this.position=value;}
		}

		#endregion
	}
}
