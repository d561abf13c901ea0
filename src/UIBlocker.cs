/*
 * Keeps one persistent instance that shows or hides a blocking panel. Any later copy destroys its
 * whole GameObject, and the surviving instance lasts across scene loads with its panel hidden at
 * start.
 */
using UnityEngine;

public class UIBlocker:MonoBehaviour
{
    [SerializeField] private GameObject _blockerPanel;
    
    public static UIBlocker Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        SetActive(false);
    }

    public void Lock()
    {
        SetActive(true);
    }

    public void Unlock()
    {
        SetActive(false);
    }

    private void SetActive(bool active)
    {
        _blockerPanel.SetActive(active);
    }
}
