/*
 * Reveals the path nodes of one map section as the avatar moves. Before the section the nodes are
 * all hidden and past it they are all shown. Inside it, nodes are shown in child order up to the
 * one under the current level button. It caches the section's SVG images on first enable, sets
 * their starting state from the highest unlocked level, and then reacts to avatar notifications.
 * Arrival updates the nodes at once, while movement reveals them one by one.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public sealed class MapPathRevealer : MonoBehaviour
{
    /// <summary>
    /// Stagger between node reveals. For example, the fifth revealed node (index 4) appears after
    /// 0.5 seconds.
    /// </summary>
    private const float DelayBetweenActivations = 0.125f;

    private SVGImage[] nodes;
    public MapSection mapSection;

    public void Setup(MapSection thisSection)
    {
        mapSection = thisSection;
    }

    /// <summary>
    /// Without a section nothing is cached and no observers are registered, so Setup has to run
    /// before the object is enabled for it to react.
    /// </summary>
    private void OnEnable()
    {
        if (mapSection == null)
        {
            return;
        }

        // Nodes are gathered only once, including inactive children. A section whose end level is
        // already unlocked starts fully shown.
        if (nodes == null || nodes.Length == 0)
        {
            nodes = gameObject.GetComponentsInChildren<SVGImage>(true);

            if (SingletonMono<LevelController>.instance != null)
            {
                var highestUnlockedLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
        
                if (highestUnlockedLevel >= mapSection.endLevel) 
                {
                    EnableAll();
                } 
                else  
                {
                    DisableAll();
                }   
            }
            else
            {
                DisableAll();
            }
        }

        NotificationServer.instance.addObserver(gameObject, "AvatarAtLevelButton", UpdateNodesImmediately);
        NotificationServer.instance.addObserver(gameObject, "MoveTowardsLevelButton", UpdateNodesWithAnimation);
    }

    private void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "AvatarAtLevelButton");
        NotificationServer.instance.removeObserver(gameObject, "MoveTowardsLevelButton");
    }

    private void UpdateNodesWithAnimation(object note)
    {
        var mapButton = note as GameObject;

        if (mapButton != null)
        {
            UpdateNodes(mapButton, true);
        }
    }

    private void UpdateNodesImmediately(object note)
    {
        var mapButton = note as GameObject;

        if (mapButton != null)
        {
            UpdateNodes(mapButton, false);
        }
    }

    private void UpdateNodes(GameObject mapButton, bool isAnimatingActivation)
    {
        if (nodes != null) 
        {
            // Cancels staggered reveals still pending from an earlier update.
            StopAllCoroutines();

            var levelNumber = GetLevelNumberFromMapGameobject(mapButton);

            var shouldDisableNodes = mapSection.startLevel > levelNumber;
	
            var shouldEnableNodes = mapSection.endLevel <= levelNumber;

            if (shouldDisableNodes) 
            {
                DisableAll();
            } 
            else if (shouldEnableNodes) 
            {
                EnableAll();
            }
            else
	        {
                // Inside the section, the first child's RectTransform serves as the hit area when
                // the button has children, and the button's own RectTransform otherwise.
                RectTransform mapButtonRectTransform = null;

                if (mapButton.transform.childCount > 0)
                {
                    mapButtonRectTransform = mapButton.transform.GetChild(0).GetComponent<RectTransform>();
                }
                else
                {
                    mapButtonRectTransform = mapButton.GetComponent<RectTransform>();
                }

		        var nodesToEnable = new List<GameObject>();

		        // Walks the inactive nodes in child order and collects each one up to and
		        // including the first whose position lies inside the button's rectangle. Active
		        // nodes are skipped, and if no node hits, every inactive node is collected.
		        for (var i = 0; i < nodes.Length; ++i) 
		        {
			        if (nodes[i].gameObject.activeInHierarchy == false) 
			        {   
				        var nodeWithinBounds = RectTransformUtility.RectangleContainsScreenPoint(mapButtonRectTransform, nodes[i].transform.position);
                     
				        if (nodeWithinBounds) 
				        {
					        nodesToEnable.Add(nodes[i].gameObject);
					        break;
				        }
				        nodesToEnable.Add(nodes[i].gameObject);
			        }
		        }

		        if (nodesToEnable.Count > 0) 
		        { 
			        for (var nodeIndex = 0; nodeIndex < nodesToEnable.Count; ++nodeIndex) 
			        {
				        var node = nodesToEnable[nodeIndex];

				        if (isAnimatingActivation) 
				        {
					        var nodeEnablingAnimationDelay = DelayBetweenActivations * nodeIndex;

					        // node is declared inside the loop, so each delayed callback activates
					        // its own node.
					        AnimationHelper.playAfterDelay(this, nodeEnablingAnimationDelay, () => 
					        {
						        node.SetActive(true);
					        });
				        } 
				        else 
				        {
					        node.SetActive(true);
				        }
			        }
		        }
            }
        }
    }

    /// <summary>
    /// A narrative map button counts as the level after the one that unlocks it, so
    /// unlockAfterLevel 12 gives 13. Any other object gives -1.
    /// </summary>
    private int GetLevelNumberFromMapGameobject(GameObject mapObject)
    {
        var levelButton = mapObject.GetComponent<LevelButton>();

        if (levelButton != null) 
        {
            return levelButton.levelNumber;
        }

        var narrativeMapTransition = mapObject.GetComponent<NarrativeMapButton>();

        if (narrativeMapTransition != null) 
        {
            var unlockedAfterLevel = narrativeMapTransition.unlockAfterLevel;

            return unlockedAfterLevel + 1;
        }

        return -1;
    }

    private void EnableAll() 
    {
        if (nodes != null)
        {
            for (var i = 0; i < nodes.Length; ++i) 
            {
                nodes[i].gameObject.SetActive(true);
            }
        }
    }

    private void DisableAll() 
    {
        if (nodes != null)
        {
            for (var i = 0; i < nodes.Length; ++i) 
            {
                nodes[i].gameObject.SetActive(false);
            }
        }
    }
}
