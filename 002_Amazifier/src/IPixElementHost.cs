/*
 * Declares how a host manages PixElement items: selecting, adding, deleting with optional undo
 * data, clearing, and four stacking-order moves. PixElementActionType names the add, delete and
 * update changes.
 */
namespace Amazifier
{
	public enum PixElementActionType
	{
		Add,
		Delete,
		Update
	}

	public interface IPixElementHost
	{
		PixElement CurrentPixElement { get; }
		int PixElementCount { get; }
		void SelectPixElement(PixElement pe);
		void DeletePixElement(PixElement pe, bool bSaveUndoData);
		void AddPixElement(PixElement pe);
		void ClearAllPixElements();
		void SendPixElementToBack(PixElement pe);
		void SendPixElementBack(PixElement pe);
		void BringPixElementToFront(PixElement pe);
		void BringPixElementForward(PixElement pe);
	}
}
