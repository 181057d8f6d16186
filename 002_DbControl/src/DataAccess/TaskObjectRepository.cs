/*
 * Holds Task Scheduler tasks keyed by name and raises events when tasks are added or removed.
 * LoadTasks groups the FactoryModel's tasks by server and connects to each server's scheduler. It
 * then fetches each named task, rewrites the Line and Type entries in its semicolon-separated
 * description to match the model, fills an empty principal user from the author, and adds the
 * task. Missing tasks and failing servers are reported through UiMessage and skipped, so loading
 * carries on. ReplaceTask swaps a task in place without raising events, and GetTasks returns a
 * copy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DbControl.Model;
using Microsoft.Win32.TaskScheduler;

namespace DbControl.DataAccess {
	public class TaskAddedEventArgs : EventArgs {
		public TaskAddedEventArgs(Task newTask) {
			NewTask = newTask;
		}

		public Task NewTask { get; private set; }
	}


	public class TaskRemovedEventArgs : EventArgs {
		public TaskRemovedEventArgs(Task removedTask) {
			RemovedTask = removedTask;
		}

		public Task RemovedTask { get; private set; }
	}
	
	public class TaskObjectRepository {
		private readonly List<Task> _taskObjects;

		public TaskObjectRepository() {
			_taskObjects = new List<Task>();
		}

		public event EventHandler<TaskAddedEventArgs> TaskAdded;
		public event EventHandler<TaskRemovedEventArgs> TaskRemoved;

		public void AddTask(Task taskObject) {
			if (taskObject == null) throw new ArgumentNullException(nameof(taskObject));
			
			if (!_taskObjects.Where(n => n.Name == taskObject.Name).Any()) { //Überprüft nur das Vorhandensein einer Task mit gleicher ID, deren Eigenschaften aber unterschiedlich sein können.
				_taskObjects.Add(taskObject);
				TaskAdded?.Invoke(this, new TaskAddedEventArgs(taskObject));
			}
		}

		/// <summary>
		/// Die Repository-Task wird durch die im FactoryModel gespeicherte ausgetauscht.
		/// </summary>
		/// <param name="taskObject">Neue Task, welche die alte Task im TaskObject-Repository ersetzen soll.</param>
		public void ReplaceTask(Task taskObject) {
			if (taskObject == null) throw new ArgumentNullException(nameof(taskObject));

			if (_taskObjects.Where(n => n.Name == taskObject.Name).Any()) {
				// Single would throw on two tasks with one name; AddTask never stores such a pair.
				// The new task is inserted at the old task's index, pushing the old one back a
				// place, before the old one is removed.
				Task replacedTask = _taskObjects.Where(n => n.Name == taskObject.Name).Single();
				int _repTaskIndex = _taskObjects.IndexOf(replacedTask);
				_taskObjects.Insert(_repTaskIndex, taskObject);
				_taskObjects.Remove(replacedTask);
			} else {
				// With no task of that name the list stays unchanged, and only an informational
				// message is shown.
				UiMessage.Display(LangResource.LangResource.STasksRepNotFound +"(" + taskObject.Name + ")", "", UiMessage.eType.Info);
			}
		}
		
		public void RemoveTask(Task taskObject) {
			if (taskObject == null) throw new ArgumentNullException(nameof(taskObject));

			if (_taskObjects.Where(n => n.Name == taskObject.Name).Any()) {
				// TaskRemoved fires whenever a task with that name exists, carrying the passed
				// instance.
				_taskObjects.Remove(taskObject);
				TaskRemoved?.Invoke(this, new TaskRemovedEventArgs(taskObject));
			}
		}

		public bool ContainsTaskByName(string Name) {
			// Both null and empty names raise ArgumentNullException.
			if (string.IsNullOrEmpty(Name)) throw new ArgumentNullException(nameof(Name));

			if (_taskObjects.Where(n => n.Name == Name).Any()) return true;
			else return false;
		}

		public List<Task> GetTasks() {
			return new List<Task>(_taskObjects);
		}

		public void ClearTaskObjects() {
			// Walks from the end so each removal leaves the unvisited lower indices in place; each
			// removal raises TaskRemoved.
			for (int i = _taskObjects.Count - 1; i >= 0; i--) {
				RemoveTask(_taskObjects[i]);
			}
		}

		public void LoadTasks(FactoryModel factoryModel) {
			SortedList<string, List<FITask>> tasksByServer = factoryModel.SortTasksByServer();

			foreach (string server in tasksByServer.Keys) {
				try {
					// The try covers the whole server, so an exception on any of its tasks skips
					// that server's remaining tasks and moves on to the next server.
					TaskService ts = new TaskService(server);

					foreach (FITask ft in tasksByServer[server]) {
						Task obj = ts.GetTask(ft.Name);
						if (obj == null) {
							UiMessage.Display(LangResource.LangResource.STasksRepTaskNotExist + ft.Name + " (" + ft.Line + "/" + ft.Location.Name +")", LangResource.LangResource.STasksRepTaskNotExist + ft.Name + " (" + ft.Line + "/" + ft.Location.Name + ")", UiMessage.eType.Warning);
							continue;
						}
						// Only existing Line and Type parts are rewritten, and missing ones are
						// not added. Example: "Line:L1;Type:CleanupDb;x" with model line L2
						// becomes "Line:L2;Type:CleanupDb;x".
						string[] _desc = (obj.Definition.RegistrationInfo.Description ?? "").Split(';'); //Metadaten auf TaskDescription schreiben
						for (int i = 0; i < _desc.Length; i++) {
							string s = _desc[i];
							if (s.Contains(':')) {
								string[] _part = s.Split(':');
								if (_part[0] == "Line") {
									if (_part[1] != ft.Line) _desc[i] = "Line:" + ft.Line;
								}
								if (_part[0] == "Type") {
									if (_part[1] != ft.Type.ToString()) _desc[i] = "Type:" + ft.Type.ToString();
								}
							}
						}
						string _newdesc = "";
						for (int i = 0; i < _desc.Length; i++) {
							// Every part but the last is followed by ';', so "a;a" stays "a;a".
							if(i == _desc.Length - 1) _newdesc = _newdesc + _desc[i]; else _newdesc = _newdesc + _desc[i] +";";
						}
						// This changes only the fetched task's definition object; no save call is
						// made in this method.
						obj.Definition.RegistrationInfo.Description = _newdesc;

						if (string.IsNullOrEmpty(obj.Definition.Principal.UserId)) obj.Definition.Principal.UserId = obj.Definition.RegistrationInfo.Author;
						// AddTask skips names already held, so a task name found on two servers
						// keeps the copy loaded first.
						AddTask(obj);
					}
				} catch (System.IO.FileNotFoundException) { //Server nicht gefunden.
					UiMessage.Display(LangResource.LangResource.STaskMsgServerFail + server, LangResource.LangResource.STaskMsgServerFail + server, UiMessage.eType.Warning);
					continue;
				} catch (Exception io) {
					UiMessage.Display(LangResource.LangResource.STasksRepLoadFail + server, server + ": " + io.Message, UiMessage.eType.Warning);
					continue;
				}
				
			}
		}
	}
}
