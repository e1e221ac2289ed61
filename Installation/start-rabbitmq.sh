#!/bin/sh
# Starts Debian's RabbitMQ server (apt-get install -y rabbitmq-server), which stands in for MSMQ: Mono's
# System.Messaging sends and receives through its Mono.Messaging.RabbitMQ provider (see welbeza-env.sh).
# Safe to run again: a running server is left alone.
#   - A queue path .\private$\name is the RabbitMQ queue "private$\name" on localhost:5672 (user guest);
#     the queue is declared on its first Send or Receive.
#   - MessageQueue.Exists only knows the queues this process has created or opened.
#   - A process that used a queue keeps its RabbitMQ connection, so it ends only through Environment.Exit
#     (or a ServiceBase stop), not by returning from Main.
rabbitmqctl -q status >/dev/null 2>&1 || rabbitmq-server -detached
# await_startup fails while the node is still coming up, so it is tried for up to a minute.
i=0
until rabbitmqctl -q await_startup >/dev/null 2>&1; do
  i=$((i + 1))
  [ $i -ge 60 ] && { echo "RabbitMQ did not start" >&2; exit 1; }
  sleep 1
done
