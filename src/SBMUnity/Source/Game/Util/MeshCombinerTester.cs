/*
 * Debug component that drives a MeshCombiner from keyboard input, one action per frame. D removes
 * the mesh with id 3. A adds the test object's renderer at the test transform and recombines. R
 * swaps a mesh. Space builds a combine mesh for every listed object and then creates the combos.
 */
using System.Collections.Generic;
using Source.Game.Util;
using UnityEngine;

public class MeshCombinerTester : MonoBehaviour
{
    private MeshCombiner _meshCombiner;
    public GameObject _testObjectToAdd;
    public Transform _testTransform;
    public List<GameObject> _objectsToBatch;

    private void Awake()
    {
        // Created in Awake so that it exists before any Update key check uses it.
        _meshCombiner = new MeshCombiner();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            _meshCombiner.RemoveMeshById(3);
        }
        else if (Input.GetKeyDown(KeyCode.A))
        {
            _meshCombiner.AddRenderer(new CombineInstanceInfo(_testObjectToAdd.GetComponentInChildren<MeshRenderer>(), _testTransform));
            _meshCombiner.CombineSkinnedMeshes(false);
        }
        else if (Input.GetKeyDown(KeyCode.R))
        {
            // This indexes element 0, so an empty list throws here. The first object's name is the
            // same string that Space passes to CreateSingleCombineMesh.
            _meshCombiner.ReplaceMesh(_objectsToBatch[0].name, _testObjectToAdd.GetComponentInChildren<MeshRenderer>());
        }
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            for (int i = 0; i < _objectsToBatch.Count; i++)
            {
                GameObject o = _objectsToBatch[i];
                _meshCombiner.CreateSingleCombineMesh(o, _testTransform, o.name);
            }

            // This runs only after every listed object has been registered in the loop above.
            _meshCombiner.CreateCombos();
        }
    }
}
