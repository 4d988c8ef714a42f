using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Classe para realizar pathfinding em mesh 3d
/// </summary>
public class PathFinding
{
    // v lista de poligonos do estado atual
    // ad lista de poligonos adjacentes do estado atual
    private List<Polygon> polyList = new List<Polygon>();
    /// <summary>
    /// Kept only so DebugDraw can draw shared edges; the search itself uses Polygon.Adj and
    /// AdjEdge.
    /// </summary>
    private List<PolygonAdj> polyAdj  = new List<PolygonAdj>();
    /// <summary>
    /// Cap on the A* loop, compared against iter in GetPathNode.
    /// </summary>
    private int maxIter = 100;

    // v vetores auxiliares para economizar gc
    private Vector3 pAux1 = Vector3.zero;
    /// <summary>
    /// Only x and y are written in GetPath, so z stays 0 for every query and the whole search works
    /// on the XY plane.
    /// </summary>
    private Vector3 pAux2 = Vector3.zero;

    /// <summary>
    /// Construtor, define se o grafo de poligonos irá ser carregado
    /// </summary>
    public PathFinding(Mesh mesh)
    {
        // A null mesh leaves the graph empty, and any later search then finds no polygon and
        // returns null.
        if (mesh == null) return;
        ExtraiPoligonos(mesh);
        ExtraiAdjacencia();
    }

    /// <summary>
    /// Carrega no grafo os poligonos
    /// </summary>
    private void ExtraiPoligonos(Mesh mesh)
    {
        // v propriedades do grafo de poligonos
        Vector3[] verts = mesh.vertices;
        Vector3[] normals = mesh.normals;
        int[] tris = mesh.triangles;

        // Each group of three indices is one triangle, and its polygon id is i / 3, so ids match
        // positions in polyList.
        for (int i = 0; i < tris.Length; i = i + 3)
        {
            // utiliza a mesh para definir cada poligono por seus vertices e a normal da superficie
            Vector3[] arr = new Vector3[3];
            arr[0] = verts[tris[i]];
            arr[1] = verts[tris[i + 1]];
            arr[2] = verts[tris[i + 2]];
            // The face normal is the average of the vertex normals and is not renormalised, so its
            // length can be below 1.
            Vector3 n = (normals[tris[i]] + normals[tris[i + 1]] + normals[tris[i + 2]]) / 3f;
            polyList.Add(new Polygon(i / 3, arr, n));
        }
    }

    /// <summary>
    /// carrega o grafo de pathfinding poligonal com suas adjacencias
    /// </summary>
    private void ExtraiAdjacencia()
    {
        // processa cada poligono, se ele possui dois pontos iguais com outro poligono
        // ele é um poligono adjacente e pode ser inserido no grafo
        foreach (Polygon p in polyList)
        {
            foreach (Polygon k in polyList)
            {
                // Every ordered pair is tested, O(n^2), so each shared edge is recorded once from
                // each side.
                if (p == k) continue;

                Vector3 a = p.verts[0];
                Vector3 b = p.verts[1];
                Vector3 c = p.verts[2];

                Vector3 d = k.verts[0];
                Vector3 e = k.verts[1];
                Vector3 f = k.verts[2];

                // Vertices match only by Vector3.Equals, which is exact; welded meshes with
                // identical positions are needed for any adjacency to be found.
                int c1 = (a.Equals(d) || a.Equals(e) || a.Equals(f)) ? 1 : 0;
                int c2 = (b.Equals(d) || b.Equals(e) || b.Equals(f)) ? 1 : 0;
                int c3 = (c.Equals(d) || c.Equals(e) || c.Equals(f)) ? 1 : 0;

                // Exactly two shared vertices means a shared edge. Three would mean a duplicate
                // triangle, and one means only a touching corner.
                if (c1 + c2 + c3 == 2)
                {
                    Vector3 v1 = Vector3.zero;
                    Vector3 v2 = Vector3.zero;

                    // separa a aresta que compartilham
                    // define os vertices da aresta em ordem - sentido do relogio

                    if (c1 + c2 == 2)
                    {
                        v1 = a;
                        v2 = b;
                    }

                    if (c3 + c2 == 2)
                    {
                        v1 = b;
                        v2 = c;
                    }

                    if (c3 + c1 == 2)
                    {
                        v1 = c;
                        v2 = a;
                    }

                    // constroi a adjacencia
                    Vector3[] edge = new Vector3[2];
                    edge[0] = v1;
                    edge[1] = v2;
                    p.Adj.Add(k ); // apenas adjacecias que realmente existem
                    // Keyed by neighbour id; FunnelAlgorithm reads the edge from the later polygon
                    // toward the earlier one to get its left/right orientation.
                    p.AdjEdge[k.id] = edge;

                    // debug
                    polyAdj.Add(new PolygonAdj(p.id, k.id, v1, v2));

                }
            }
        }
    }

    /// <summary>
    /// Retorna o poligono em que a posição dada se encontra
    /// </summary>
    public int FindPolygonInPosition(Vector3 p, bool near = false)
    {
        foreach (Polygon pol in polyList)
        {
            if (pol.containsPoint(p)) return pol.id;
        }

        // caso nenhum poligono, pode buscar poligono mais proximo da posição
        if (near)
        {
            float minor = float.MaxValue;
            int result = 0;
            // Distances are compared squared.
            for(int i=0; i<polyList.Count; i++)
            {
                Vector3 dp = polyList[i].center - p;
                float dist = Vector3.Dot(dp, dp);
                if(dist < minor)
                {
                    minor = dist;
                    result = polyList[i].id;
                }
            }
            return result;
        }

        // poligono não encontrado
        return -1;
    }

    /// <summary>
    /// realiza pathfinding indo da posição inicial a final, pode retornar caminho repreenchendo o path passado como parametro
    /// caso enviar near como true, na busca do poligono de origem, ira retornar o poligono mais proximo da mesma, caso esteja fora.
    /// </summary>
    public LinkedList<Vector3> GetPath(float x0, float y0, float x1, float y1, List<int> path = null, bool near = false)
    {
        // recolhe posições de origem e destino
        pAux1.x = x0; pAux1.y = y0;
        pAux2.x = x1; pAux2.y = y1;
        
        // caso de aldeão em local não alcancável, busca em poligono mais próximo pra não bugar
        int p0 = FindPolygonInPosition(pAux1, near);
        // Only the start may fall back to the nearest polygon; a destination outside the mesh
        // always returns null.
        int p1 = FindPolygonInPosition(pAux2);
        if (p0 == -1 || p1 == -1) return null;

        // caminho poligonal
        if (path == null)
            path = new List<int>();
        // The return value is ignored. The list is filled in place, so a reused list passed in
        // must be empty or the old path is kept in front.
        GetPathNode(p0, p1, path);

        // caminho por pontos
        return FunnelAlgorithm( path, pAux1, pAux2);
    }

    /// <summary>
    /// busca o melhor caminho em um grafo de poligonos apartir de um poligono inical indo ate o final.
    /// caso o poligono final não seja encontrado em um número de iterações definissido a busca volta seu caminho
    /// e retorna o poligono mais proximo do final que possa ser encontrado
    /// </summary>
    private bool GetPathNode(int start, int end, List<int> path)
    {
        // reseta dados de pathfinding
        foreach (Polygon p in polyList) p.ResetAStarData();

        // fila de prioridade com os proximos poligonos a processar
        PriorityQueue<float, int> frontEnd = new PriorityQueue<float, int>();

        // dados do poligono atual
        polyList[start].parent = -1;
        polyList[start].g = 0;
        // Heuristic is a squared distance, so it can overestimate, and the result is not
        // guaranteed to be shortest.
        polyList[start].h = Heuristic(start, end);
        polyList[start].f = polyList[start].g + polyList[start].h;
        polyList[start].isInOpen = true;
        // Priority is f; equal priorities are dequeued in insertion order.
        frontEnd.Enqueue(start, polyList[start].f);

        int iter = 0;
        // Closest polygon to the end reached so far, the goal when the end cannot be reached.
        int closest = start;

        // loop processando vizinhos e montando caminho
        while (!frontEnd.IsEmpty)
        {
            // se mais de x iterações sem sucesso, para pra evitar lentidão 
            // e retorna heuristica mais proxima do final
            if (iter > maxIter) break;

            // poligono atual
            int current = frontEnd.Dequeue();
            polyList[current].isInOpen = false;

            // caso alcançou o final, para
            if (current == end)
                break;
            if (polyList[current].h < polyList[closest].h)
                closest = current;

            // vizinhos do poligono atual
            foreach (Polygon adj in polyList[current].Adj)
            {
                int child = adj.id;

                // atualiza heuristica do child
                float newG = Heuristic(current, child) + polyList[child].custo + polyList[current].g;

                // caso poligono já foi visitado ignora e vai pra o proximo
                if( ( polyList[child].isInOpen || polyList[child].isInClosed ) && polyList[child].g <= newG )
                    continue;
                float oldF = polyList[child].f;

                // senão atualiza parent do poligono
                polyList[child].parent = current;

                // atualiza custo
                polyList[child].g = newG;
                polyList[child].h = Heuristic(child, end);
                polyList[child].f = polyList[child].g + polyList[child].h;

                // marca como closed setado novamente para closed caso tenha já sido visitado
                if(polyList[child].isInClosed)
                    polyList[child].isInClosed = false;

                // coloca na fila para ser visitado depois
                if (!polyList[child].isInOpen)
                {
                    frontEnd.Enqueue(child, polyList[child].f);
                    polyList[child].isInOpen = true;
                }
                else
                    frontEnd.Replace(child, oldF, polyList[child].f);

            }

            // indica que já foi visitado, não faz sentido visitar ele 2 vezes
            polyList[current].isInClosed = true;
            iter++;
        }

        // esquematiza caminho
        int e = end;
        if (iter > maxIter && !frontEnd.IsEmpty) // caso o final não tenha sido encontrado
            e = frontEnd.Dequeue(); // busca um poligono mais próximo do alvo
        else if (polyList[end].parent == -1) // the end is out of reach
            e = closest;

        // Walks parent links back to the start, whose parent is -1, and builds the list
        // start-first.
        while( e != -1)
        {
            path.Insert(0, e);
            e = polyList[e].parent;
        }

        return true;
    }

    private float Heuristic(int a, int b)
    {
        // squared distance between centers
        Vector3 diff = polyList[a].center - polyList[b].center;
        // Squared distance avoids a sqrt, e.g. centres 3 and 4 apart on x and y give 25, not 5.
        return Vector3.Dot(diff, diff);
    }

    //v usando pra debug no editor
    public void DebugDraw()
    {
        // poligonos
        foreach (Polygon p in polyList)
        {
            // normal do poligono
            Debug.DrawLine(p.center, p.center + 10f * p.normal, Color.yellow);

            Debug.DrawLine(p.center - 2f * Vector3.right, p.center + 2f * Vector3.right, Color.yellow);
            Debug.DrawLine(p.center - 2f * Vector3.up, p.center + 2f * Vector3.up, Color.yellow);

            // wireframe do poligono
            Debug.DrawLine(p.verts[0], p.verts[1], Color.black);
            Debug.DrawLine(p.verts[1], p.verts[2], Color.black);
            Debug.DrawLine(p.verts[2], p.verts[0], Color.black);

        }

        // adjacencia
        foreach (PolygonAdj p in polyAdj)
        {
            Polygon p0 = polyList[p.p0];
            Polygon p1 = polyList[p.p1];

            Debug.DrawLine(p0.center, p1.center, Color.clear);
            Debug.DrawLine(p.edge[0], p.edge[1], Color.gray);
        }
    }

    public void DebugCaminho(List<int> path, Vector3 start, Vector3 dest)
    {
        // recolhe dados do caminho
        if (path.Count > 1)
        {
            for (int i=1; i < path.Count; i++)
            {
                // recoleta os vertices da aresta comum entre o poligono anterio e atual
                Vector3[] e = polyList[path[i - 1]].AdjEdge[path[i]];
                Debug.DrawLine(e[0], e[1], Color.magenta);
            }
        }

        // centro do poligono
        LinkedList<Vector3> camC = PolygonCenter(path, start, dest);

        // centro da aresta comuns dos poligonos
        LinkedList<Vector3> camE = EdgeCenter(path, start, dest);

        // centro da aresta ajustado com solução barbante
        LinkedList<Vector3> camFunnel = FunnelAlgorithm(path, start, dest);

        DrawPath(camC, Color.blue);
        DrawPath(camE, Color.red);
        DrawPath(camFunnel, Color.green);

    }

    public void DrawPath(LinkedList<Vector3> cam1, Color cor)
    {
        // desenha o caminho partindo do incio até o final
        LinkedListNode<Vector3> p1 = cam1.First;
        // The path must hold at least one point; an empty list throws here.
        for (LinkedListNode<Vector3> p2 = cam1.First.Next; p2 != null; p2 = p2.Next)
        {
            // desenha uma linha ligando os pontos
            Debug.DrawLine(p1.Value, p2.Value, cor);
            p1 = p2;
        }
    }

    // funções para gerar caminhos, debugando cada poligono em destaque
    // casos de teste: funcionamento da funnel, problema de colocar ponto exatamente dentro / fora do navmesh

    private LinkedList<Vector3> PolygonCenter(List<int> path, Vector3 start, Vector3 dest)
    {
        // debug - centro de cada poligono
        if (path.Count <= 1)
        {
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();
            dcam.AddLast(start);
            dcam.AddLast(dest);
            return dcam;
        }

        if (path.Count > 1)
        {
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();
            dcam.AddLast(start);
            for (int i = 1; i < path.Count; i++)
            {
                // ponto de transição com anterior - centro do poligono
                dcam.AddLast(polyList[path[i]].center);
            }
            dcam.AddLast(dest);
            return dcam;
        }

        return null;
    }

    private LinkedList<Vector3> EdgeCenter(List<int> path, Vector3 start, Vector3 dest)
    {
        // debug - centro da aresta comum
        if (path.Count <= 1)
        {
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();
            dcam.AddLast(start);
            dcam.AddLast(dest);
            return dcam;
        }

        if (path.Count > 1)
        {
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();
            dcam.AddLast(start);
            for (int i = 1; i < path.Count; i++)
            {
                // ponto de transição com anterior - centro da aresta
                Vector3[] edge = polyList[path[i - 1]].AdjEdge[path[i]];
                dcam.AddLast((edge[0] + edge[1]) * 0.5f);
            }
            dcam.AddLast(dest);
            return dcam;
        }

        return null;
    }

    private LinkedList<Vector3> FunnelAlgorithm(List<int> path, Vector3 start, Vector3 dest)
    {
        if (path.Count <= 1)
        {
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();
            dcam.AddLast(start);
            dcam.AddLast(dest);
            return dcam;
        }

        if (path.Count > 1)
        {
            // esquematiza vertices das arestas comuns em uma fila
            Vector3[] Eleft = new Vector3[path.Count + 1];
            Vector3[] Eright = new Vector3[path.Count + 1];

            // incializa vertices apos ponto inicial (start)
            Eleft[0] = start;
            Eright[0] = start;

            for (int i = 1; i < path.Count; i++)
            {
                // ponto de transição com anterior - centro da aresta
                Vector3[] edge = polyList[path[i]].AdjEdge[path[i - 1]];
                Eleft[i] = edge[0];
                Eright[i] = edge[1];
            }

            // incializa ultimo vertice antes de ponto final (dest)
            Eleft[path.Count] = dest;
            Eright[path.Count] = dest;

            // caminho final
            LinkedList<Vector3> dcam = new LinkedList<Vector3>();

            // inicializa origem
            Vector3 apex = start;

            if (path.Count <= 1)
            {
                dcam.AddLast(dest);
            }
            else
            {

                dcam.AddLast(start);
                // inicializa lado esquerdo e direito (origem + primeiro ponto da aresta comum)
                Vector3 portLeft = Eleft[0];
                Vector3 portRight = Eright[0];

                // indices do funil
                int indLeft = 0, indRight = 0, tempPind = 0;

                // para cada ponto da aresta comum apartir do primeiro
                for (int i = 1; i <= path.Count; i++)
                {
                    // coleta vertices da aresta comum esqerda e direita
                    Vector3 left = Eleft[i], right = Eright[i];

                    // procura esquerda
                    if (VectorSign(apex, portRight, right) <= 0f)
                    {
                        // novo ponto estreita o funil
                        if (apex.Equals(portRight) || VectorSign(apex, portLeft, right) > 0f)
                        {
                            portRight = right;
                            indRight = i;
                        }

                        // tenta nova direção, direção inválida
                        else
                        {
                            // The left boundary crossed the right, so the left point becomes a
                            // corner of the path and the new apex; duplicates are skipped.
                            if (!dcam.Last.Value.Equals(portLeft)) dcam.AddLast(portLeft);

                            apex = portLeft;
                            tempPind = indLeft; // recua ponteiro pro ponto de origem

                            // volta pra posição recuada
                            {
                                portLeft = apex;
                                portRight = apex;
                                indLeft = tempPind;
                                indRight = tempPind;
                                // Setting i to the apex index and then continue makes the for
                                // loop's i++ restart at the portal right after the new apex.
                                i = tempPind;
                                continue;
                            }
                        }
                    }

                // procura direita, sempre que comprime esquerda tenta comprimir direita
                        if (VectorSign(apex, portLeft, left) >= 0f)
                    {
                        // novo ponto estreita o funil
                        if (apex.Equals(portLeft) || VectorSign(apex, portRight, left) < 0f)
                        {
                            portLeft = left;
                            indLeft = i;
                        }

                        // tenta nova direção, direção inválida
                        else
                        {
                            if(!dcam.Last.Value.Equals(portRight)) dcam.AddLast(portRight);

                            apex = portRight;
                            tempPind = indRight; // recua ponteiro pro ponto de origem

                            // volta pra posição recuada
                            {
                                portLeft = apex;
                                portRight = apex;
                                indLeft = tempPind;
                                indRight = tempPind;
                                i = tempPind;
                                continue;
                            }
                        }
                    }

                }

                dcam.AddLast(dest);
                return dcam;
            }
        }

        // caso nunca entre no if de step 1
        return null;
    }

    // se sinal de z no cross product do vetor b-a pelo vetor c-a for positivo, c esta a esquerda de b, se não direita
    private float VectorSign(Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 ab = (b - a);
        Vector3 ac = (c - a);
        return Vector3.Cross(ab, ac).z;
    }
}

/// <summary>
/// Classe para conter dados de um poligono do grafo de pathfinding e auxiliar busca
/// </summary>
public class Polygon
{
    // v dados do poligono
    public int id;
    public Vector3[] verts;
    public Vector3 center;
    public Vector3 normal;

    // A* informações para não repetir poligonos
    public bool isInClosed = false;
    public bool isInOpen = false;

    // A* informações
    public float f, g, h;
    public int parent = -1;
    public float custo = 1f;
    public List<Polygon> Adj = new List<Polygon>();
    public Dictionary<int, Vector3[]> AdjEdge = new Dictionary<int, Vector3[]>();

    // construtor do polygono
    public Polygon(int id, Vector3[] v, Vector3 n, float custo = 1f)
    {
        this.id = id;
        verts = v;
        normal = n;
        this.custo = custo;

        // calcula o centro
        Vector3 center = Vector3.zero;
        foreach (Vector3 a in v)
            center = center + a;
        // The centroid is the mean of the three vertices, used for the heuristic and for the
        // nearest-polygon fallback.
        center = center / (float)v.Length;
        this.center = center;
    }

    public void ResetAStarData()
    {
        f = g = h = 0;
        parent = -1;
        isInClosed = false;
        isInOpen = false;
    }

    // testa se o ponto está dentro do triângulo usando coordenadas baricêntricas
    public bool containsPoint(Vector3 p)
    {
        Vector3 AC = verts[2] - verts[0];
        Vector3 AB = verts[1] - verts[0];
        Vector3 AP = p - verts[0];

        float dot00 = Vector3.Dot(AC, AC);
        float dot01 = Vector3.Dot(AC, AB);
        float dot02 = Vector3.Dot(AC, AP);
        float dot11 = Vector3.Dot(AB, AB);
        float dot12 = Vector3.Dot(AB, AP);
        // A degenerate triangle with collinear vertices makes this 1/0, and u and v become
        // infinite or NaN, so the point is never reported inside.
        float divide = 1 / (dot00 * dot11 - dot01 * dot01);
        float u = (dot11 * dot02 - dot01 * dot12) * divide;
        float v = (dot00 * dot12 - dot01 * dot02) * divide;

        // The edge u+v=1 is excluded, so points exactly on that edge are not counted as inside.
        return u >= 0 && v >= 0 && (u + v) < 1;
    }
}

/// <summary>
/// Classe para conter relação de adjacencia entre dois poligonos
/// </summary>
public class PolygonAdj
{
    public int p0, p1;
    public Vector3[] edge;

    // construtor
    public PolygonAdj(int a, int b, Vector3 edge1, Vector3 edge2)
    {
        p0 = a;
        p1 = b;
        edge = new Vector3[2];
        edge[0] = edge1;
        edge[1] = edge2;
    }
}

/// <summary>
/// Classe para conter a fila de prioridade de busca
/// </summary>
public class PriorityQueue<P, V>
{
    // dicinario com lista de processamento 
    private SortedDictionary<P, LinkedList<V>> list = new SortedDictionary<P, LinkedList<V>>();

    // construtor
    public PriorityQueue()
    {
    }

    // colocar na pilha do processamente ordenado pela menor distancia
    public void Enqueue(V value, P priority)
    {
        LinkedList<V> q;

        // caso já exista poligono na lista de prioridade com a mesma distancia - dijkstra
        // deve apenas colocar depois da fila que está lá
        if (!list.TryGetValue(priority, out q))
        {
            q = new LinkedList<V>();
            list.Add(priority, q);
        }

        q.AddLast(value);
    }

    // pega poligono na fila de prioridade de menor distancia para ser processado
    public V Dequeue()
    {
        // SortedDictionary keys ascend, so the first key is the lowest priority; calling this on
        // an empty queue throws.
        var keys = list.Keys.GetEnumerator();
        keys.MoveNext();
        var priority = keys.Current;
        LinkedList<V> queue = list[priority];
        V value = queue.First.Value;
        queue.RemoveFirst();
        
        // remove da lista a prioridade que ficou vazia
        if (queue.Count == 0)
            list.Remove(priority);

        return value;
    }

    public void Replace(V value, P oldPriority, P newPriority)
    {
        LinkedList<V> queue = list[oldPriority];
        queue.Remove(value);
        if (queue.Count == 0)
            list.Remove(oldPriority);
        Enqueue(value, newPriority);
    }

    public bool IsEmpty
    {
        get
        {
            return list.Count == 0;
        }
    }

    public override string ToString()
    {
        string result = string.Empty;
        foreach (P priority in list.Keys)
        {
            foreach (V value in list[priority])
            {
                result += value + ", ";
            }
        }
        return result;
    }
}
