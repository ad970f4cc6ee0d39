// How a Preview shows its picture: Normal is the whole picture untinted (the default), Preview is the
// dimmed, cropped tile, Level the lightly cropped level tile (Preview.cs).
public enum PreviewType
{
	Normal,
	Preview,
	Level
}
