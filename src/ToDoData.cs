/*
 * A to-do entry of title and URL, loaded as a list by ImportAllTodos.
 */
using UnityEngine;

public class ToDoData 
{
    public string title = string.Empty;
    public string url = string.Empty;
}
