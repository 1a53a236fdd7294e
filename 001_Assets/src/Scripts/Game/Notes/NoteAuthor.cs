/// <summary>
/// A fixed set of seven note authors, numbered 0 to 6.
/// </summary>
public enum NoteAuthor
{
    Niece = 0,
    Dad = 1,
    Sister = 2,
    Neighbour = 3,
    Friend = 4,
    Uncle = 5,
    Mum = 6,
}
