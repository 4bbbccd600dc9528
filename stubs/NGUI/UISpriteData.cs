// Stand-in for the NGUI widget library: UISpriteData, one sprite's entry in a UIAtlas (its name and
// pixel size).
public class UISpriteData
{
	public string name = "Sprite";
	public int width = 0;
	public int height = 0;
}
