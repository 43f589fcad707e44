using System.Collections.Generic;

namespace ZensaTra.Scheduler.helper
{
	/// <summary>
	/// Keeps blocks sorted by descending priority, so the highest priority is always first.
	/// </summary>
	internal class PrioritySortedTimeBlocks
	{
		private LinkedList<TimeBlock> _llBlocks;

		internal TimeBlock HighestTimeBlock
		{
			get
			{
				if ( _llBlocks.Count > 0 )
					return _llBlocks.First.Value;
				else
					return null;
			}
		}

		internal PrioritySortedTimeBlocks()
		{
			_llBlocks = new LinkedList<TimeBlock>();
		}

		internal void Add( TimeBlock tb )
		{
			LinkedListNode<TimeBlock> node;
			// Skips past every block with equal or higher priority, so blocks of the same priority
			// stay in the order they were added.
			for ( node = _llBlocks.First; node != null && node.Value.Priority >= tb.Priority; node = node.Next ) // Geh eine Ordnungsposition tiefer, wenn ...
			{
			}

			if ( node == null ) // Hinten einfach anhängen wenn es nirgendwo mehr hinpasst
			{
				_llBlocks.AddLast( tb );
			}
			else // Sonst dorthin schieben, wo die Priorität niedriger wird.
			{
				_llBlocks.AddBefore( node, tb );
			}
		}

		internal void Remove( TimeBlock tb )
		{
			// Removes only the first matching occurrence; a block that is not in the list leaves
			// the list unchanged.
			_llBlocks.Remove( tb );
		}
	}
}
