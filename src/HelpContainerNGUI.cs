/*
 * Registers the help elements listed on the scene's container with HelpControllerNGUI, then puts
 * the container's UI root on a named layer and sorting order. instance and Exists report a
 * container only after Init has found one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteDrawData
{
    public string atlasName;
    public string spriteName;
}

public class HelpContainerNGUI : MonoBehaviour
{
    #region SingleObgject
    static HelpContainerNGUI _instance = null;
    public static HelpContainerNGUI instance
    {
        get { return _instance; }
    }
    #endregion

    UIRoot _root;
    public UIRoot uiRoot
    {
        get { return _root; }
    }

    public string helpLayer = "GUI";
    public int sortingOrder = 10;
    public float minLifespan = 2.0f;

    public List<HelpControllerNGUI.HelpElement> elements = new List<HelpControllerNGUI.HelpElement>();
 
    public static void Init()
    {
        _instance = FindObjectOfType<HelpContainerNGUI>();

        if( _instance == null )
            return;
        
        foreach( var e in _instance.elements )
        {
            // An element without an ID gets one from the scene and element names: scene Forest and
            // element Jump give Forest_Help_Jump.
            if( string.IsNullOrEmpty( e.uniqueID ) )
                e.uniqueID = string.Format( "{0}_Help_{1}", Game.GameManager.SceneName, e.name );

            if( e.usePersonalMinLifespan == false )
                e.minLifespan = instance.minLifespan;

            e.Init();
            HelpControllerNGUI.AddElement( e );
        }
        
        // Reached only when a container exists; the first UIRoot among its children gets the layer
        // and panel order.
        _instance._root = _instance.GetComponentInChildren<UIRoot>();
        _instance._root.gameObject.layer = LayerMask.NameToLayer( _instance.helpLayer );
        _instance._root.GetComponent<UIPanel>().sortingOrder = _instance.sortingOrder;
        
    }

    public static bool Exists()
    {
        return _instance != null;
    }

}
