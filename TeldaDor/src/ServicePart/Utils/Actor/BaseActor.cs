using System;
using System.Collections.Generic;
using System.Threading;
using TeldaDor.Common;

namespace TeldaDor.ServicePart.Utils.Actor {
	/// <summary>
	/// Message loop on its own background thread: OnStart, then OnMessage for each message in the
	/// order sent, until Stop; OnStop runs last on the same thread. Messages sent before Start wait
	/// in the queue.
	/// </summary>
	public abstract class BaseActor {
		protected static readonly int CmdOffset = 0;

		private readonly LinkedList<Message> _messages = new LinkedList<Message>();
		private bool _stopped;
		private int _currentWhat;

		public void Start() {
			lock (_messages) {
				_stopped = false;
			}
			new Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
		}

		public void Stop() {
			lock (_messages) {
				_stopped = true;
				System.Threading.Monitor.PulseAll(_messages);
			}
		}

		protected void SendEmptyMessage(int what) {
			SendMessage(new Message(what, null));
		}

		protected void SendMessage(Message msg) {
			lock (_messages) {
				_messages.AddLast(msg);
				System.Threading.Monitor.PulseAll(_messages);
			}
		}

		/// <summary>
		/// Drops the pending messages of the kind being handled; other kinds stay queued.
		/// </summary>
		protected void ClearMessages() {
			lock (_messages) {
				for (var node = _messages.First; node != null; ) {
					var next = node.Next;
					if (node.Value.What == _currentWhat) _messages.Remove(node);
					node = next;
				}
			}
		}

		private void Run() {
			OnStart();
			while (true) {
				Message msg;
				lock (_messages) {
					while (_messages.Count == 0 && !_stopped)
						System.Threading.Monitor.Wait(_messages);
					if (_stopped) break;
					msg = _messages.First.Value;
					_messages.RemoveFirst();
					_currentWhat = msg.What;
				}
				try {
					OnMessage(msg);
				} catch (Exception e) {
					Log.Error(this, "Failed to process " + msg + ": " + e);
				}
			}
			OnStop();
		}

		protected abstract void OnStart();

		protected abstract void OnStop();

		protected abstract void OnMessage(Message msg);
	}
}
