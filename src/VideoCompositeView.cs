using RenderHeads.Media.AVProVideo;

using UnityEngine;

public class VideoCompositeView : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {}

    // Update is called once per frame
    void Update()
    {}

    public void Enable2DView()
    {}

    public void Enable360View()
    {}
}
