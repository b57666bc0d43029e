using System.Collections.Generic;
using UnityEngine;


namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Static Utility Class for Helping with Mesh related procedures
    /// </summary>
    public static class UtilityMesh
    {
        /// <summary>
        /// Generates a Line Mesh between two points with the given parameters;
        /// </summary>
        public static GameObject GenerateLineMesh ( Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshHeight, string meshName, ref Material setMaterial )
        {
            // Create a new GameObject
            GameObject go = new GameObject ( meshName );

            // Add a MeshFilter component to the GameObject
            MeshFilter meshFilter = go.AddComponent<MeshFilter> ();

            // Add a MeshRenderer component to the GameObject
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer> ();

            // Create a new mesh
            meshFilter.mesh = GenerateLineMeshWithTransparency ( startPosition, endPosition, intervalDistance, meshHeight, 80, 0 );

            // Place the GameObject at the start position
            go.transform.position = startPosition;

            // Set the material
            if ( setMaterial != null )
            {
                go.GetComponent<Renderer> ().material = setMaterial;
            }

            // Return the GameObject
            return go;
        }

        private static Mesh GenerateLineMesh ( Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshThickness )
        {
            // Create a new list of vertices
            List<Vector3> vertices = new List<Vector3> ();

            // Create a new list of triangles
            List<int> triangles = new List<int> ();

            // Create a new list of UV coordinates
            List<Vector2> uvCoordinates = new List<Vector2> ();

            // Calculate the distance between the start and end positions
            float lineLength = Vector3.Distance ( startPosition, endPosition );

            // Calculate the direction from the start to the end position
            Vector3 lineDirection = endPosition - startPosition;
            Vector3 normalizedDirection = lineDirection.normalized;

            // Calculate the number of vertices to generate
            int numVertices = ( int ) ( lineLength / intervalDistance ) + 1;

            // Calculate the perpendicular direction
            Vector3 perpendicularDirection = new Vector3 (
                -lineDirection.y,
                lineDirection.x
            ) / Mathf.Sqrt ( lineDirection.x * lineDirection.x + lineDirection.y * lineDirection.y ) * meshThickness;

            // Calculate the UV coordinates scale factor
            float uvScale = meshThickness * 2f;

            // Generate the vertices and UV coordinates
            for ( int i = 0; i < numVertices; i++ )
            {
                // Calculate the distance from the start position to the current vertex
                float vertexDistance = i * intervalDistance;

                // Calculate the position of the current vertex
                Vector3 vertex = normalizedDirection * vertexDistance;

                // Calculate the position of the top vertex
                Vector3 topVertex = vertex + perpendicularDirection;
                vertices.Add ( topVertex );

                // Calculate the position of the bottom vertex
                Vector3 bottomVertex = vertex - perpendicularDirection;
                vertices.Add ( bottomVertex );

                // Calculate the UV coordinates for the top vertex
                uvCoordinates.Add ( new Vector2 ( topVertex.x / uvScale, topVertex.y / uvScale ) );

                // Calculate the UV coordinates for the bottom vertex
                uvCoordinates.Add ( new Vector2 ( bottomVertex.x / uvScale, bottomVertex.y / uvScale ) );
            }

            // Generate the triangles
            for ( int i = 0; i < vertices.Count - 2; i++ )
            {
                // Calculate the offset from the start of the triangle
                int offset = ( i % 2 ) + 1;

                // Add the first vertex of the triangle
                triangles.Add ( i );

                // Add the second vertex of the triangle
                triangles.Add (
                    i + ( 3 - offset )
                );

                // Add the third vertex of the triangle
                triangles.Add ( i + offset );
            }

            // Create a new mesh
            var mesh = new Mesh
            {
                vertices = vertices.ToArray (),
                triangles = triangles.ToArray (),
                uv = uvCoordinates.ToArray ()
            };

            // Recalculate the normals of the mesh
            mesh.RecalculateNormals ();

            // Recalculate the bounds of the mesh
            mesh.RecalculateBounds ();

            // Return the mesh
            return mesh;
        }

        /// <summary>
        /// Generates a Mesh in the shape of a line. 
        /// </summary>
        private static Mesh GenerateHorizontalMesh ( float distance, float vertexInterval, float meshHeight )
        {
            List<Vector3> vertices = new List<Vector3> ();
            List<int> triangles = new List<int> ();
            List<Vector2> uvCoordinates = new List<Vector2> ();

            int vertexCount = ( int ) ( distance / vertexInterval ) + 1;
            Vector3 meshHeightOffset = new Vector3 ( 0, meshHeight, 0 );

            // Generate the vertices.
            for ( int i = 0; i < vertexCount; i++ )
            {
                // Calculate the distance from the center.
                float vertexDistanceFromCenter = i * vertexInterval;

                // Create a vector from the center of the mesh to the current vertex.
                Vector3 v = new Vector3 ( vertexDistanceFromCenter, 0, 0 );

                // Add the vertex to the list of vertices.
                vertices.Add ( v + meshHeightOffset );
                vertices.Add ( v - meshHeightOffset );

                // Calculate the UV coordinates for the current vertex.
                uvCoordinates.Add ( new Vector2 ( ( float ) vertexDistanceFromCenter / ( float ) vertexCount, 1f ) );
                uvCoordinates.Add ( new Vector2 ( ( float ) vertexDistanceFromCenter / ( float ) vertexCount, 0f ) );
            }

            // Generate the triangles.
            for ( int i = 0; i < vertices.Count - 2; i++ )
            {
                // Calculate the offset from the start of the triangle.
                int offset = ( i % 2 ) + 1;

                // Add the first vertex of the triangle.
                triangles.Add ( i );
                triangles.Add ( i + ( 3 - offset ) );
                triangles.Add ( i + offset );
            }

            // Create the mesh.
            var mesh = new Mesh
            {
                vertices = vertices.ToArray (),
                triangles = triangles.ToArray (),
                uv = uvCoordinates.ToArray ()
            };

            // Recalculate the normals and bounds of the mesh.
            mesh.RecalculateNormals ();
            mesh.RecalculateBounds ();

            // Return the mesh.
            return mesh;
        }

        /// <summary>
        /// Generates a Line Mesh. Optionally can take a percentage to begin the transparency towards the end of the line.
        /// </summary>
        private static Mesh GenerateLineMeshWithTransparency ( Vector3 startPosition, Vector3 endPosition, float intervalDistance, float meshHeight, int percentToFadeFrom, float targetFade )
        {
            var mesh = GenerateLineMesh ( startPosition, endPosition, intervalDistance, meshHeight );

            Color [] colors = new Color [ mesh.vertices.Length ];

            int percentage = ( int ) ( colors.Length * ( percentToFadeFrom / 100f ) );
            float targetAlpha = 1;

            if ( percentage < colors.Length )
            {
                for ( int i = 0 ; i < colors.Length ; i++ )
                {
                    colors [ i ] = Color.white;

                    if ( i % 2 == 0 )
                    {
                        targetAlpha = Mathf.Lerp ( 1, targetFade, ( float ) ( i - percentage ) / ( colors.Length - percentage ) );
                    }

                    colors [ i ].a = targetAlpha;
                }
                mesh.colors = colors;
            }

            return mesh;
        }
    }
}
