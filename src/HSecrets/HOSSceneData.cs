/*
 * Once the atlas manager singleton is ready, points it at this scene's item-list atlas. Also adds
 * a debug-menu section that can hide or show each direct child of this object.
 */
using UnityEngine;
using Belviro;
using System.Collections;
using Belviro.Core;
using System.Collections.Generic;

namespace HSecrets
{
  public class HOSSceneData : MonoBehaviour
  {
    [SerializeField]
    private UIAtlas                                         m_itemListAtlas         = null;

    private List<GameObject> m_objects = new List<GameObject>();

    private IEnumerator Start()
    {
      while (!SingletonManager.IsReady<AtlasManager>()) yield return null;

      if (m_itemListAtlas != null)
      {
        SingletonManager.Get<AtlasManager>().UpdateReferencedAtlasFor(m_itemListAtlas);
      }

      // Children are collected only when registration succeeds, and only the direct children
      // present at this moment, so objects added later never appear in the menu.
      if (RsDebugMenu.DebugMenuSubscribers.Register(OnDebugMenu))
      {
        for (int i = 0; i < transform.childCount; ++i)
        {
          m_objects.Add(transform.GetChild(i).gameObject);
        }
      }
    }

    private void OnDestroy()
    {
      // Runs whether or not Start registered the callback or finished waiting.
      RsDebugMenu.DebugMenuSubscribers.Deregister(OnDebugMenu);
    }

    public UIAtlas GetItemListAtlas()
    {
      return m_itemListAtlas;
    }

    private void OnDebugMenu(System.Enum evtType, GameObject gObj, params object[] parameters)
    {
      using (new RsDebugMenu.Helpers.SectionBlock())
      {
        if (RsDebugMenu.Helpers.SectionOpened("No More Secrets"))
        {
          RsDebugMenu.Helpers.Header("Controls");
          RsDebugMenu.Helpers.Space();

          foreach (GameObject obj in m_objects)
          {
            // Each button's label and action follow the child's own active flag, so one click
            // toggles it.
            if (obj.activeSelf)
            {
              if (RsDebugMenu.Helpers.Button("Hide " + obj.name, 300.0f))
              {
                obj.SetActive(false);
              }
            }
            else
            {
              if (RsDebugMenu.Helpers.Button("Show " + obj.name, 300.0f))
              {
                obj.SetActive(true);
              }
            }
          }
        }
      }
    }
  }
}
