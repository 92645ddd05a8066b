/*
 * Graph step node that acts on entry. It either instantiates the controller prefab under the scene
 * object named "Controllers" or destroys the first Controller found, then leaves at once through
 * its exit port.
 */
using Mibeza;
using UnityEngine;
using XNode;

// Spawns or destroys a controller when the node is entered.
[Node.CreateNodeMenu("Controllers/ControllerSpawner")]
[Node.NodeTint("#7751c4")]
[Node.NodeWidth(300)]
public class ControllerSpawnerNode : StepNode
{
    [SerializeField]
    private ControlType controlType;

    [SerializeField]
    private GameObject controllerPrefab;
    public override void OnEnter()
    {
        base.OnEnter();

        switch (controlType)
        {
            case ControlType.Spawn:
                Instantiate(controllerPrefab, GameObject.Find("Controllers").transform);
                break;
            case ControlType.Destroy:
                Controller controller = FindObjectOfType<Controller>();
                if (controller != null)
                {
                    Destroy(controller.gameObject);
                }
                break;
        }

        // Exiting in the same call makes the node pass straight through in the graph.
        OnExit("exit");
    }

    private enum ControlType
    {
        Spawn,
        Destroy,
    }
}
