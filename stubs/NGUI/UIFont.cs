// Stand-in for the NGUI widget library: UIFont, the bitmap font a UILabel uses. Only its identity
// (name) matters here; no glyph data is kept.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
